// Stand-in for the IDE platform's diagram graphs (JetBrains.Application.UI.Diagramming.DiagramGraphBase,
// SimpleDiagramGraph, DiagramGraphNode): a graph that keeps the nodes, edges and group nodes given to it, links
// each edge to its ends, and maps each nested element to its group.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.Application.UI.Diagramming
{
  public class DiagramGraphBase : IDiagramGraph
  {
    protected List<IDiagramGraphNode> myNodes = new List<IDiagramGraphNode>();
    protected List<IDiagramGraphEdge> myEdges = new List<IDiagramGraphEdge>();
    protected Dictionary<object, IDiagramGraphElement> myCustomElements = new Dictionary<object, IDiagramGraphElement>();
    private Dictionary<IDiagramGraphElement, IDiagramGroupNode> myHierarchyMap = new Dictionary<IDiagramGraphElement, IDiagramGroupNode>();

    public ICollection<IDiagramGraphNode> Nodes => myNodes;
    public ICollection<IDiagramGraphEdge> Edges => myEdges;
    public Dictionary<object, IDiagramGraphElement> CustomElements => myCustomElements;

    /// <summary>Each nested element's group, as the grouping last set it.</summary>
    public Dictionary<IDiagramGraphElement, IDiagramGroupNode> HierarchyMap => myHierarchyMap;

    /// <summary>The group nodes among the custom elements.</summary>
    public virtual IEnumerable<IDiagramGroupNode> GroupNodes => myCustomElements.Values.OfType<IDiagramGroupNode>().Distinct().ToList();

    public int GroupingDepth { get; set; }

    public void AddElement(IDiagramGraphElement element)
    {
      switch (element)
      {
        case IDiagramGraphEdge edge: AddEdge(edge); break;
        case IDiagramGraphNode node: AddNode(node); break;
      }
    }

    /// <summary>Whether the graph holds the node, group node or edge.</summary>
    public virtual bool Contains(IDiagramGraphElement element)
    {
      switch (element)
      {
        case IDiagramGraphEdge edge: return myEdges.Contains(edge);
        case IDiagramGroupNode groupNode: return GroupNodes.Contains(groupNode);
        case IDiagramGraphNode node: return myNodes.Contains(node);
        default: return false;
      }
    }

    public bool RemoveElement(IDiagramGraphElement element)
    {
      switch (element)
      {
        case IDiagramGraphEdge edge: return RemoveEdge(edge);
        case IDiagramGraphNode node: return RemoveNode(node);
        default: return false;
      }
    }

    /// <summary>A group node joins the custom elements under itself; any other node joins the nodes once.</summary>
    public virtual void AddNode(IDiagramGraphNode node)
    {
      if (node is IDiagramGroupNode groupNode)
      {
        if (!myCustomElements.ContainsValue(groupNode)) myCustomElements[groupNode] = groupNode;
        return;
      }
      if (!myNodes.Contains(node)) myNodes.Add(node);
    }

    /// <summary>Adds the edge once and records it at its source and target.</summary>
    public virtual void AddEdge(IDiagramGraphEdge edge)
    {
      if (myEdges.Contains(edge)) return;
      myEdges.Add(edge);
      if (edge.Source != null && !edge.Source.Outcoming.Contains(edge)) edge.Source.Outcoming.Add(edge);
      if (edge.Target != null && !edge.Target.Incoming.Contains(edge)) edge.Target.Incoming.Add(edge);
    }

    /// <summary>Removes the node with the edges at it; a group node leaves the custom elements.</summary>
    public virtual bool RemoveNode(IDiagramGraphNode node)
    {
      if (node is IDiagramGroupNode groupNode)
      {
        var keys = myCustomElements.Where(pair => Equals(pair.Value, groupNode)).Select(pair => pair.Key).ToList();
        foreach (var key in keys) myCustomElements.Remove(key);
        return keys.Count > 0;
      }
      if (!myNodes.Remove(node)) return false;
      foreach (var edge in node.Incoming.Concat(node.Outcoming).ToList())
        RemoveEdge(edge);
      return true;
    }

    /// <summary>Removes the edge and its records at its source and target.</summary>
    public virtual bool RemoveEdge(IDiagramGraphEdge edge)
    {
      if (!myEdges.Remove(edge)) return false;
      edge.Source?.Outcoming.Remove(edge);
      edge.Target?.Incoming.Remove(edge);
      return true;
    }

    public IDiagramGroupNode GetImmediateParent(IDiagramGraphElement element) =>
      element != null && myHierarchyMap.TryGetValue(element, out var parent) ? parent : null;

    /// <summary>A graph of the same type holding the same elements, in collections of its own.</summary>
    public virtual IDiagramGraph Clone()
    {
      var copy = (DiagramGraphBase) MemberwiseClone();
      copy.myNodes = new List<IDiagramGraphNode>(myNodes);
      copy.myEdges = new List<IDiagramGraphEdge>(myEdges);
      copy.myCustomElements = new Dictionary<object, IDiagramGraphElement>(myCustomElements);
      copy.myHierarchyMap = new Dictionary<IDiagramGraphElement, IDiagramGroupNode>(myHierarchyMap);
      return copy;
    }

    public virtual void Dump(TextWriter writer)
    {
      foreach (var node in myNodes) node.Dump(writer);
      foreach (var edge in myEdges) edge.Dump(writer);
    }
  }

  public class SimpleDiagramGraph : DiagramGraphBase
  {
  }

  /// <summary>A node that keeps its edges; the name is the subclass's.</summary>
  public abstract class DiagramGraphNode : IDiagramGraphNode
  {
    private readonly List<IDiagramGraphEdge> myOutcoming = new List<IDiagramGraphEdge>();
    private readonly List<IDiagramGraphEdge> myIncoming = new List<IDiagramGraphEdge>();

    public abstract string Name { get; }
    public bool IsValid { get; set; } = true;
    public ICollection<IDiagramGraphEdge> Outcoming => myOutcoming;
    public ICollection<IDiagramGraphEdge> Incoming => myIncoming;

    public virtual void Dump(TextWriter writer) => writer.WriteLine(Name);

    public override string ToString() => Name;
  }
}
