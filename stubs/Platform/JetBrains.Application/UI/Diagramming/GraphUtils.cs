// Stand-in for the IDE platform's diagram graph utilities (JetBrains.Application.UI.Diagramming.GraphUtils and the
// graph extensions): depth-first search, transitive edges, containment, the elements of a graph, nested items.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.Application.UI.Diagramming
{
  public static class GraphUtils
  {
    /// <summary>
    /// Depth-first search from <paramref name="start"/> along the graph's outgoing edges that pass
    /// <paramref name="followEdge"/>. A node is entered when <paramref name="enterNode"/> returns true (it decides
    /// on revisits); <paramref name="leaveNode"/> runs once its edges are done.
    /// </summary>
    public static void GraphDfs(IDiagramGraphNode start, IDiagramGraph graph, Func<IDiagramGraphNode, bool> enterNode,
      Func<IDiagramGraphEdge, bool> followEdge, Action<IDiagramGraphNode> leaveNode)
    {
      if (start == null || !enterNode(start)) return;
      foreach (var edge in start.Outcoming.ToList())
      {
        if (edge.Target == null || !followEdge(edge) || !graph.ContainsEdge(edge)) continue;
        GraphDfs(edge.Target, graph, enterNode, followEdge, leaveNode);
      }
      leaveNode(start);
    }

    /// <summary>
    /// Finds the transitive edges among those that pass <paramref name="shouldProcessEdge"/>: an edge from A to C is
    /// transitive when C is reached from A by a longer way through such edges. Each is handed to
    /// <paramref name="processEdge"/>; without <paramref name="includeTransitive"/> each then leaves the graph.
    /// </summary>
    public static void ProcessTransitiveEdges(this IDiagramGraph graph, bool includeTransitive,
      Func<IDiagramGraphEdge, bool> shouldProcessEdge, Action<IDiagramGraphEdge> processEdge)
    {
      var considered = graph.Edges.Where(edge => edge.Source != null && edge.Target != null && shouldProcessEdge(edge)).ToList();
      var outgoing = considered.ToLookup(edge => edge.Source);
      var transitive = new List<IDiagramGraphEdge>();
      foreach (var edge in considered)
      {
        var others = outgoing[edge.Source].Where(other => !ReferenceEquals(other, edge) && !Equals(other.Target, edge.Source));
        var reached = new HashSet<IDiagramGraphNode> {edge.Source};
        var pending = new Stack<IDiagramGraphNode>(others.Select(other => other.Target));
        while (pending.Count > 0)
        {
          var node = pending.Pop();
          if (!reached.Add(node)) continue;
          foreach (var next in outgoing[node]) pending.Push(next.Target);
        }
        reached.Remove(edge.Source);
        if (reached.Contains(edge.Target)) transitive.Add(edge);
      }

      foreach (var edge in transitive)
      {
        processEdge(edge);
        if (!includeTransitive) graph.RemoveElement(edge);
      }
    }

    public static bool ContainsNode(this IDiagramGraph graph, IDiagramGraphNode node) =>
      node != null && (graph.Nodes.Contains(node) || node is IDiagramGroupNode groupNode && graph.GroupNodes.Contains(groupNode));

    public static bool ContainsEdge(this IDiagramGraph graph, IDiagramGraphEdge edge) => edge != null && graph.Edges.Contains(edge);

    /// <summary>The graph's nodes, group nodes and edges.</summary>
    public static IEnumerable<IDiagramGraphElement> Elements(this IDiagramGraph graph) =>
      graph.Nodes.Cast<IDiagramGraphElement>().Concat(graph.GroupNodes).Concat(graph.Edges).ToList();

    /// <summary>The number of elements under the group that are no groups themselves, at any depth.</summary>
    public static int GetNestedItemsCount(IDiagramGroupNode groupNode) =>
      groupNode.NestedElements.Sum(element => element is IDiagramGroupNode nested ? GetNestedItemsCount(nested) : 1);

    /// <summary>The nodes with the edges at them.</summary>
    public static ICollection<IDiagramGraphElement> GetRelatedElements(this IEnumerable<IDiagramGraphNode> nodes)
    {
      var result = new List<IDiagramGraphElement>();
      foreach (var node in nodes)
      {
        if (!result.Contains(node)) result.Add(node);
        if (node is IDiagramGroupNode) continue;
        foreach (var edge in node.Incoming.Concat(node.Outcoming))
          if (!result.Contains(edge)) result.Add(edge);
      }
      return result;
    }

    /// <summary>Adds the groups that hold the element to the list, the immediate one first.</summary>
    public static void GetParentsChain(this IDiagramGraph graph, IDiagramGraphElement element, List<IDiagramGroupNode> parents)
    {
      for (var parent = graph.GetImmediateParent(element); parent != null && !parents.Contains(parent); parent = graph.GetImmediateParent(parent))
        parents.Add(parent);
    }

    /// <summary>Removes the elements that don't pass the filter (edges first, then nodes and groups).</summary>
    public static void FilterGraph(this IDiagramGraph graph, Func<IDiagramGraphElement, bool> keep)
    {
      foreach (var edge in graph.Edges.Where(edge => !keep(edge)).ToList())
        graph.RemoveElement(edge);
      foreach (var node in graph.Nodes.Cast<IDiagramGraphElement>().Concat(graph.GroupNodes).Where(node => !keep(node)).ToList())
        graph.RemoveElement(node);
    }

    /// <summary>Forgets the edge at this node.</summary>
    public static void RemoveEdge(this IDiagramGraphNode node, IDiagramGraphEdge edge)
    {
      node.Incoming.Remove(edge);
      node.Outcoming.Remove(edge);
    }
  }
}
