/*
 * Carries the user's choices for building a view graph: which projects are in scope, whether
 * transitive edges are included, the grouping, and the diff, path and NuGet flags.
 * ArchitectureGraphManager reads these values in GetViewModel and FillViewModelGraph. All values
 * are set once in a constructor and exposed through read-only properties.
 */
using System.Collections.Generic;
using JetBrains.Application.Progress;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ProjectModel;
 
namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading
{
  public class GraphInputSettings
  {
    /// <summary>
    /// The scope collection is kept as the caller's reference, so later changes the caller makes to
    /// it are seen here.
    /// </summary>
    private readonly ICollection<IProject> myScope;
    private readonly bool myIncludeTransitive;
    private readonly GroupingId myGroupingId;
    private readonly bool myShowDiff;
    private readonly bool myShowPaths;
    private readonly bool myShowNuGet;
 
    public GraphInputSettings(ICollection<IProject> scope, bool includeTransitive,
      GroupingId groupingId, bool showDiff, bool showPaths, bool showNuGet = false)
    {
      myScope = scope;
      myIncludeTransitive = includeTransitive;
      myGroupingId = groupingId;
      myShowDiff = showDiff;
      myShowPaths = showPaths;
      myShowNuGet = showNuGet;
    }
 
    /// <summary>
    /// This shorter form always includes transitive edges and groups by solution folders.
    /// </summary>
    public GraphInputSettings(ICollection<IProject> selectedProjects, bool showDiff, bool showPaths,
      bool showNuGet = false)
    {
      myScope = selectedProjects;
      myShowDiff = showDiff;
      myShowPaths = showPaths;
      myShowNuGet = showNuGet;
      myIncludeTransitive = true;
      myGroupingId = ArchitectureGroupings.SolutionFolders;
    }
 
    public GroupingId GroupingId
    {
      get { return myGroupingId; }
    }
 
    public bool IncludeTransitive
    {
      get { return myIncludeTransitive; }
    }
 
    public ICollection<IProject> Scope
    {
      get { return myScope; }
    }
 
    public bool ShowDiff
    {
      get { return myShowDiff; }
    }
 
    public bool ShowPaths
    {
      get { return myShowPaths; }
    }
    /// <summary>
    /// ShowNuGet is false unless a constructor is given true.
    /// </summary>
    public bool ShowNuGet
    {
      get { return myShowNuGet; }
    }
  }
}
