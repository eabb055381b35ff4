/*
 * A view graph over a persistent architecture graph. It holds the subset of the owner's nodes and
 * edges that this diagram shows, plus flags for advanced content and for path display. Lookups ask
 * the persistent owner first and accept the result only if this view contains it; folders fall
 * back to the custom-element map that groupings fill. Nodes should be added before AddPathEdges,
 * because it only copies path edges whose two ends are already in this view.
 */
using System.IO;
using System.Linq;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.PersistentMap;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.TreeModels.API;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.Util;
using JetBrains.Util.Lifetimes;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph
{
  public class ArchitectureViewModelGraph : DiagramGraphBase, IArcitectureViewGraph
  {
    /// <summary>
    /// May be null, since the constructor accepts a null solution.
    /// </summary>
    private readonly ISolution mySolution;
    private readonly IArchitecturePersistentGraph myPersistentOwner;

    private readonly bool myShowPathes;
    private readonly bool myShowAdvanced = true;

    public ArchitectureViewModelGraph([CanBeNull] ISolution solution, IArchitecturePersistentGraph persistentOwner, bool showAdvanced, bool showPathes)
    {
      mySolution = solution;
      myPersistentOwner = persistentOwner;
      myShowAdvanced = showAdvanced;
      myShowPathes = showPathes;
    }

    public IArchitecturePersistentGraph PersistentOwner
    {
      get { return myPersistentOwner; }
    }

    public bool ShowAdvanced
    {
      get { return myShowAdvanced; }
    }

    public bool ShowPathes
    {
      get { return myShowPathes; }
    }

    public bool HasAnyPath { get; set; }

    public ISolution Solution
    {
      get { return mySolution; }
    }

    /// <summary>
    /// Returns false for null or for an edge not in Edges. Otherwise it removes the edge from the
    /// backing list, leaving its source and target nodes in the graph.
    /// </summary>
    public override bool RemoveEdge(IDiagramGraphEdge edge)
    {
      if (edge == null) return false;
      if (!Edges.Contains(edge)) return false;
      myEdges.Remove(edge);
      return true;
    }

    /// <summary>
    /// Writes each node with its outgoing and incoming edge counts, then each custom element with
    /// its runtime type name and, for group nodes, the names of nested elements. Only edges that
    /// are IProjectModelEdge are written, as "source -&gt; target" followed by the edge type.
    /// </summary>
    public override void Dump(TextWriter writer)
    {
      writer.WriteLine("Nodes:");
      foreach (IDiagramGraphNode n in Nodes)
      {
        writer.WriteLine();
        writer.WriteLine(n.Name);
        writer.WriteLine("outcoming edges count: {0}", n.Outcoming.Count);
        writer.WriteLine("incoming edges count: {0}", n.Incoming.Count);
      }

      writer.WriteLine();
      writer.WriteLine("Group nodes:");
      foreach (IDiagramGraphElement el in myCustomElements.Values)
      {
        writer.WriteLine();
        writer.WriteLine(el.Name);
        writer.WriteLine(el.GetType().Name);

        IDiagramGroupNode groupNode = el as IDiagramGroupNode;
        if (groupNode != null)
        {
          writer.WriteLine("Nested elements:");
          foreach (IDiagramGraphElement nestedElement in groupNode.NestedElements)
          {
            writer.WriteLine(nestedElement.Name);
          }
        }
      }

      writer.WriteLine("Edges:");
      foreach (var edge in Edges.OfType<IProjectModelEdge>())
      {
        writer.WriteLine();
        writer.WriteLine("{0} -> {1}", edge.Source.Name, edge.Target.Name);
        writer.WriteLine(edge.Type);
      }

      writer.WriteLine("Nodes:");
    }



    /// <summary>
    /// Returns null for a null element, for an element the owner knows but this view does not
    /// contain, and for an element that is neither a view member nor a folder with a group node
    /// here.
    /// </summary>
    public IProjectModelGraphElement TryGetGraphElement([CanBeNull] IProjectElement projectModelElement)
    {
      if (projectModelElement == null) return null;

      // The owner lookup covers the whole persistent graph, so its result is checked against this
      // view before it is returned.
      IProjectModelGraphElement el = myPersistentOwner.TryGetGraphElement(projectModelElement);
      if (el != null)
      {
        var node = el as IDiagramGraphNode;
        if (node != null && GraphUtils.ContainsNode(this, node))
          return el;

        var edge = el as IDiagramGraphEdge;
        if (edge != null && GraphUtils.ContainsEdge(this, edge))
          return edge as IProjectModelGraphElement;
      }

      // Folder group nodes are not in the persistent graph. Groupings store them in
      // myCustomElements keyed by the folder object, and that key is looked up here.
      var folder = projectModelElement as IProjectFolder;
      if (folder != null)
      {
        IDiagramGraphElement folderElement;
        myCustomElements.TryGetValue(folder, out folderElement);
        return folderElement as IProjectModelGraphElement;
      }
      return null;
    }

    /// <summary>
    /// Only nodes that implement IArchitectureAssemblyNode, or edges contained in this view, pass
    /// the filter. There is no folder fallback for string ids.
    /// </summary>
    public IProjectModelGraphElement TryGetGraphElement(string persistentId)
    {
      IProjectModelGraphElement el = myPersistentOwner.TryGetGraphElement(persistentId);
      if (el != null)
      {
        var node = el as IArchitectureAssemblyNode;
        if (node != null && GraphUtils.ContainsNode(this, node))
          return el;

        var edge = el as IDiagramGraphEdge;
        if (edge != null && GraphUtils.ContainsEdge(this, edge))
          return edge as IProjectModelGraphElement;
      }

      return null;
    }

    /// <summary>
    /// An element already present is ignored, so repeated adds keep one copy.
    /// </summary>
    public override void AddNode(IDiagramGraphNode node)
    {
      if (!myNodes.Contains(node))
        myNodes.Add(node);
    }

    public override void AddEdge(IDiagramGraphEdge edge)
    {
      if (!myEdges.Contains(edge))
        myEdges.Add(edge);
    }

    /// <summary>
    /// Copies each ModulesPathEdge from the owner that has a target, when both of its ends are
    /// shown in this view.
    /// </summary>
    public void AddPathEdges()
    {
      foreach (var edge in myPersistentOwner.Edges.OfType<ModulesPathEdge>())
        if (edge.Target != null)
        {
          // The PathExists check keeps out path edges that would repeat connectivity already
          // visible. For example, if A->B and B->C are in the view, a path edge A->C is skipped.
          if (GraphUtils.ContainsNode(this, edge.Source) &&
              GraphUtils.ContainsNode(this, edge.Target) &&
              !ProjectModelGraphUtils.PathExists(this, edge.Source, edge.Target))
          {
            AddEdge(edge);
          }
        }
    }
  }
}
