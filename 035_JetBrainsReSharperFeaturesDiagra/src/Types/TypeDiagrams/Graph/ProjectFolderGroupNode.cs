/*
 * Represents a project folder as a group box in a diagram graph. It has no edges, holds a set of
 * nested elements and is identified by the folder it wraps. ProjectStructureGrouping creates these
 * nodes, stores them in the graph's custom elements keyed by folder and nests them under an
 * ancestor folder group. The display name is worked out once, from this node's immediate parent in
 * the graph when Name is first read.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.Util;


namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph
{
  public class ProjectFolderGroupNode : IDiagramGroupNode
  {
    private readonly IProjectFolder myProjectFolder;
    private readonly IDiagramGraph myGraph;

    /// <summary>
    /// Hash set, so adding the same element twice keeps a single entry.
    /// </summary>
    private readonly JetHashSet<IDiagramGraphElement> myNestedElements =
      new JetHashSet<IDiagramGraphElement>();

    private int myLevel;
    private string myCachedName;

    public ProjectFolderGroupNode(IProjectFolder projectFolder, IDiagramGraph graph)
    {
      myProjectFolder = projectFolder;
      myGraph = graph;
    }

    public string Name
    {
      // Computed on the first read and cached; later changes to this node's parent in the graph do
      // not update it.
      get { return myCachedName ?? (myCachedName = GetName()); }
    }

    private string GetName()
    {
      // Prefixes "...\" when the parent group is a folder other than this folder's direct parent,
      // which shows that folders in between were skipped. For example, under a group for folder A,
      // a node for A\B\C is named "...\C" and a node for A\B is named "B". A project always shows
      // its plain name.
      if (myGraph.GetImmediateParent(this) is ProjectFolderGroupNode parentNode && !(myProjectFolder is IProject))
      {
        if (myProjectFolder.ParentFolder != parentNode.ProjectFolder)
          return string.Format("...\\{0}", myProjectFolder.Name);
      }

      return myProjectFolder.Name;
    }

    private IProjectFolder GetNextChildAfterRoot(ProjectFolderGroupNode immediateParent)
    {
      for (var parent = myProjectFolder; parent != null; parent = parent.ParentFolder)
      {
        if (parent.ParentFolder == immediateParent.ProjectFolder)
          return parent;
      }

      return null;
    }

    public bool IsValid
    {
      get { return ProjectFolder.IsValid(); }
      set { throw new NotImplementedException("setting IsValid for ProjectFolderGroupNode"); }
    }

    public ICollection<IDiagramGraphEdge> Outcoming
    {
      get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
    }

    public ICollection<IDiagramGraphEdge> Incoming
    {
      get { return EmptyList<IDiagramGraphEdge>.InstanceList; }
    }

    public void Dump(System.IO.TextWriter writer) { throw new NotImplementedException(); }

    public ICollection<IDiagramGraphElement> NestedElements
    {
      get { return myNestedElements; }
    }

    public int Level
    {
      get { return myLevel; }
      set { myLevel = value; }
    }

    public IProjectFolder ProjectFolder
    {
      get { return myProjectFolder; }
    }

    /// <summary>
    /// Equality and hash code depend only on the wrapped folder, so two nodes for the same folder
    /// are equal even when built for different graphs.
    /// </summary>
    protected bool Equals(ProjectFolderGroupNode other)
    {
      return Equals(myProjectFolder, other.myProjectFolder);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      if (obj.GetType() != GetType())
        return false;

      return Equals((ProjectFolderGroupNode)obj);
    }

    public override int GetHashCode()
    {
      return (myProjectFolder != null ? myProjectFolder.GetHashCode() : 0);
    }
  }
}
