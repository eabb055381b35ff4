/*
 * Search request that shows a diagram of the selected projects and the projects that depend on
 * them, instead of returning found usages. If an architecture graph descriptor is supplied, its
 * projects are checked at once. Otherwise a graph is built from the solution and opened, and the
 * same check runs later against the new descriptor. Every path returns null rather than a
 * collection of occurrences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.Requests;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Navigation
{
  public class DependentProjectsDiagramRequest : SearchUsagesRequest
  {
    private readonly IEnumerable<IProject> myProjects;
    /// <summary>
    /// Null means no architecture diagram is open. In that case Search builds and opens one before
    /// checking projects.
    /// </summary>
    [CanBeNull] private readonly ArchitectureGraphDescriptor myGraphDescriptor;

    public DependentProjectsDiagramRequest(IEnumerable<IProject> projects, [CanBeNull] ArchitectureGraphDescriptor graphDescriptor, ISolution solution, ISearchDomain searchDomain)
      : base(solution, searchDomain)
    {
      myProjects = projects;
      myGraphDescriptor = graphDescriptor;
    }

    public override string Title
    {
      get { return "Dependent projects diagram"; }
    }

    protected override ITaskExecutor CreateTaskExecutor()
    {
      return SimpleTaskExecutor.Instance;
    }

    public override ICollection SearchTargets
    {
      // This request never fills SearchTargets, so any read of the property throws rather than
      // returning an empty collection.
      get { throw new InvalidOperationException("'SearchTargets' property is somehow called for diagram search request"); }
    }

    public override ICollection<IOccurrence> Search(IProgressIndicator progressIndicator)
    {
      // The projects are copied to a list once. The same list is then used to open the diagram and
      // by the deferred check, so a lazy source is enumerated only here.
      var selectedProjects = myProjects.ToList();
      // In case there is psi analysis descriptor, there is graph and it is already loaded
      if (myGraphDescriptor != null)
      {
        myGraphDescriptor.CheckTheseAndDependent(selectedProjects);
        return null;
      }

      // In case none of these are opened, we need to load it first and than check the projects
      var archGraphManager = Solution.GetComponent<ArchitectureGraphManager>();
      var graph = archGraphManager.BuildFromSolution(Solution);
      // BuildFromSolution can return null. The failure is logged, and nothing is opened or
      // checked.
      if (graph == null)
      {
        Logger.LogError("Cannot build persistent graph from solution");
        return null;
      }
      var archGraphViewer = Solution.GetComponent<ArchitectureGraphViewer>();
      var newDescriptor = archGraphViewer.OpenFromSolution(graph, Solution, selectedProjects);
      // The check on the new diagram is queued on the shell locks with a three-second delay and is
      // tied to the solution's lifetime, instead of running right after OpenFromSolution.
      Shell.Instance.Locks.QueueAt(Solution.GetLifetime(), "QueueCheckDependent", TimeSpan.FromSeconds(3), () =>
      {
        newDescriptor.CheckTheseAndDependent(selectedProjects);
      });

      return null;
    }
  }
}
