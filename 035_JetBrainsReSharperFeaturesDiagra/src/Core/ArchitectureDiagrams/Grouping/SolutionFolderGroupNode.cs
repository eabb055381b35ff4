using System.Collections.Generic;
using System.IO;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping
{
  /// <summary>
  /// Group node for a solution folder (or any project folder that holds projects). It is a
  /// project-model element too, so the graph finds it by its folder and a further grouping can
  /// nest it in the folder above.
  /// </summary>
  public class SolutionFolderGroupNode : IDiagramGroupNode, IProjectModelGraphElement, ISolutionHolderNode
  {
    private readonly IProjectFolder myFolder;
    private readonly JetHashSet<IDiagramGraphElement> myNestedElements = new JetHashSet<IDiagramGraphElement>();

    public SolutionFolderGroupNode(IProjectFolder folder)
    {
      myFolder = folder;
      IsValid = true;
      IsBinded = true;
    }

    public IProjectFolder Folder
    {
      get { return myFolder; }
    }

    public string Name
    {
      get { return myFolder.Name; }
    }

    public bool IsValid { get; set; }
    public ElementKind Kind { get; set; }
    public bool IsBinded { get; set; }
    public int Level { get; set; }

    public string SolutionIdentifier
    {
      get { return myFolder.GetPersistentID(); }
    }

    public ISolution Solution
    {
      get { return myFolder.GetSolution(); }
    }

    public ICollection<IDiagramGraphElement> NestedElements
    {
      get { return myNestedElements; }
    }

    /// <summary>
    /// Group nodes take part in no edges.
    /// </summary>
    public ICollection<IDiagramGraphEdge> Outcoming
    {
      get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
    }

    public ICollection<IDiagramGraphEdge> Incoming
    {
      get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
    }

    public void Bind(IProjectModelElement projectModelElement)
    {
      IsBinded = true;
    }

    public IProjectModelElement GetProjectModelElement(ISolution solution)
    {
      return myFolder;
    }

    public void Dump(TextWriter writer)
    {
      writer.WriteLine(Name);
    }

    protected bool Equals(SolutionFolderGroupNode other)
    {
      return Equals(SolutionIdentifier, other.SolutionIdentifier);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((SolutionFolderGroupNode) obj);
    }

    public override int GetHashCode()
    {
      return SolutionIdentifier != null ? SolutionIdentifier.GetHashCode() : 0;
    }
  }
}
