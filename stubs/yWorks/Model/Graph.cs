// Stand-in for the yFiles graph model (yWorks.Canvas.Model, yWorks.yFiles.UI.Model): model items (nodes, edges,
// labels, ports), the graph that holds them with their layouts, styles and tags, mappers, and the graph's group
// hierarchy. Everything is kept in memory; nothing is drawn here.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.LabelModels;

namespace yWorks.Canvas.Model
{
  /// <summary>An item input modes work on.</summary>
  public interface IInputModeItem
  {
    object Tag { get; set; }
  }

  public interface IModelItem : IInputModeItem
  {
  }
}

namespace yWorks.yFiles.UI.Model
{
  public interface ILabelOwner : IModelItem
  {
    IList<ILabel> Labels { get; }
  }

  public interface INode : ILabelOwner
  {
    IRectangle Layout { get; }
    INodeStyle Style { get; }
  }

  public interface IEdge : ILabelOwner
  {
    IPort SourcePort { get; }
    IPort TargetPort { get; }
    IEdgeStyle Style { get; }
  }

  public interface IPort : IModelItem
  {
    INode Owner { get; }
  }

  /// <summary>A bend of an edge; the graphs here make none.</summary>
  public interface IBend : IModelItem
  {
    IEdge Owner { get; }
    yWorks.Canvas.Geometry.IPoint Location { get; }
  }

  /// <summary>The style new edges get.</summary>
  public class EdgeDefaults
  {
    public IEdgeStyle Style { get; set; }
  }

  public interface ILabel : IModelItem
  {
    ILabelOwner Owner { get; }
    string Text { get; }
    ILabelStyle Style { get; }
    IRectangle Layout { get; }
  }

  public enum AdjacencyTypes { INCOMING = 1, OUTGOING = 2, ALL = 3 }

  internal abstract class ModelItem : IModelItem, ILabelOwner
  {
    public object Tag { get; set; }
    public List<ILabel> LabelList { get; } = new List<ILabel>();
    public IList<ILabel> Labels => LabelList.AsReadOnly();
  }

  internal sealed class SimpleNode : ModelItem, INode
  {
    public Rectangle Bounds { get; } = new Rectangle(0, 0, 0, 0);
    public IRectangle Layout => Bounds;
    public INodeStyle Style { get; set; }
    public override string ToString() => $"Node {Tag}";
  }

  internal sealed class SimplePort : IPort
  {
    public SimplePort(INode owner) { Owner = owner; }
    public INode Owner { get; }
    public object Tag { get; set; }
  }

  internal sealed class SimpleEdge : ModelItem, IEdge
  {
    public SimpleEdge(IPort source, IPort target) { SourcePort = source; TargetPort = target; }
    public IPort SourcePort { get; }
    public IPort TargetPort { get; }
    public IEdgeStyle Style { get; set; }
    public override string ToString() => $"Edge {Tag}";
  }

  internal sealed class SimpleLabel : ILabel
  {
    public SimpleLabel(ILabelOwner owner) { Owner = owner; }
    public ILabelOwner Owner { get; }
    public object Tag { get; set; }
    public string Text { get; set; }
    public ILabelStyle Style { get; set; }
    public Rectangle Bounds { get; } = new Rectangle(0, 0, 0, 0);
    public IRectangle Layout => Bounds;
  }

  /// <summary>A graph: its nodes, edges, labels and ports, their layouts, styles and tags.</summary>
  public interface IGraph
  {
    IEnumerable<INode> Nodes { get; }
    IEnumerable<IEdge> Edges { get; }
    IEnumerable<ILabel> Labels { get; }

    /// <summary>Nodes, edges and labels.</summary>
    IEnumerable<IModelItem> CollectionModel { get; }
    EdgeDefaults EdgeDefaults { get; }
    IMapperRegistry MapperRegistry { get; }
    INode CreateNode();
    IEdge CreateEdge(INode source, INode target, IEdgeStyle style = null, object tag = null);
    ILabel AddLabel(ILabelOwner owner, string text);
    ILabel AddLabel(ILabelOwner owner, ILabelModelParameter parameter, ILabelStyle style, string text, object tag = null);
    ILabel AddLabel(ILabelOwner owner, ILabelModelParameter parameter, ILabelStyle style, string text, SizeD preferredSize, object tag);
    void SetBounds(INode node, RectD bounds);
    void SetStyle(INode node, INodeStyle style);
    void SetStyle(IEdge edge, IEdgeStyle style);
    void SetStyle(ILabel label, ILabelStyle style);
    void Remove(IModelItem item);
    void Clear();
    bool Contains(IModelItem item);
    IEnumerable<IEdge> EdgesAt(INode owner, AdjacencyTypes types = AdjacencyTypes.ALL);
  }

  public class ItemEventArgs<T> : EventArgs
  {
    public ItemEventArgs(T item) { Item = item; }
    public T Item { get; }
  }

  public class DefaultGraph : IGraph
  {
    private readonly List<INode> myNodes = new List<INode>();
    private readonly List<IEdge> myEdges = new List<IEdge>();
    internal readonly GroupedGraph Grouping;

    public DefaultGraph() { Grouping = new GroupedGraph(this); }

    /// <summary>Whether changes are recorded for undo (kept; the host's own undo drives the diagrams).</summary>
    public bool Undoable { get; set; }
    public IEnumerable<INode> Nodes => myNodes.ToList();
    public IEnumerable<IEdge> Edges => myEdges.ToList();
    public IEnumerable<ILabel> Labels => myNodes.Cast<ILabelOwner>().Concat(myEdges).SelectMany(x => x.Labels).ToList();
    public IEnumerable<IModelItem> CollectionModel => myNodes.Cast<IModelItem>().Concat(myEdges).Concat(Labels).ToList();
    public IMapperRegistry MapperRegistry { get; } = new MapperRegistry();
    public EdgeDefaults EdgeDefaults { get; } = new EdgeDefaults();

    public INode CreateNode()
    {
      var node = new SimpleNode();
      node.Bounds.Set(new RectD(0, 0, 30, 30));
      myNodes.Add(node);
      return node;
    }

    public IEdge CreateEdge(INode source, INode target, IEdgeStyle style = null, object tag = null)
    {
      var edge = new SimpleEdge(new SimplePort(source), new SimplePort(target)) {Style = style ?? EdgeDefaults.Style, Tag = tag};
      myEdges.Add(edge);
      return edge;
    }

    public ILabel AddLabel(ILabelOwner owner, string text) => AddLabel(owner, null, null, text);

    /// <summary>
    /// The preferred size is estimated here as 7 per character by 16 (e.g. "abc" gives 21 x 16)
    /// without asking the style, whereas yFiles measures the label through its style's renderer.
    /// </summary>
    public ILabel AddLabel(ILabelOwner owner, ILabelModelParameter parameter, ILabelStyle style, string text, object tag = null) =>
      AddLabel(owner, parameter, style, text, new SizeD(7 * (text ?? "").Length, 16), tag);

    public ILabel AddLabel(ILabelOwner owner, ILabelModelParameter parameter, ILabelStyle style, string text, SizeD preferredSize, object tag)
    {
      var label = new SimpleLabel(owner) {Text = text, Style = style, Tag = tag};
      // The model parameter is ignored and the label's layout always sits at the origin, while
      // yFiles places a label according to its model parameter.
      label.Bounds.Set(new RectD(0, 0, preferredSize.Width, preferredSize.Height));
      ((ModelItem) owner).LabelList.Add(label);
      return label;
    }

    public void SetBounds(INode node, RectD bounds) => ((SimpleNode) node).Bounds.Set(bounds);
    public void SetStyle(INode node, INodeStyle style) => ((SimpleNode) node).Style = style;
    public void SetStyle(IEdge edge, IEdgeStyle style) => ((SimpleEdge) edge).Style = style;
    public void SetStyle(ILabel label, ILabelStyle style) => ((SimpleLabel) label).Style = style;

    public bool Contains(IModelItem item)
    {
      switch (item)
      {
        case INode node: return myNodes.Contains(node);
        case IEdge edge: return myEdges.Contains(edge);
        case ILabel label: return Contains(label.Owner);
        case IPort port: return Contains(port.Owner);
        default: return false;
      }
    }

    /// <summary>Removes the item; a node takes its edges and its place in the group hierarchy with it.</summary>
    public void Remove(IModelItem item)
    {
      // Ports and bends match no case and are left as they are, whereas removing a port in yFiles
      // also removes its edges.
      switch (item)
      {
        case INode node:
          foreach (var edge in EdgesAt(node).ToList()) Remove(edge);
          Grouping.RemoveNode(node);
          myNodes.Remove(node);
          break;
        case IEdge edge:
          myEdges.Remove(edge);
          break;
        case ILabel label:
          ((ModelItem) label.Owner).LabelList.Remove(label);
          break;
      }
    }

    public void Clear()
    {
      foreach (var edge in myEdges.ToList()) Remove(edge);
      foreach (var node in myNodes.ToList()) Remove(node);
    }

    public IEnumerable<IEdge> EdgesAt(INode owner, AdjacencyTypes types = AdjacencyTypes.ALL) =>
      myEdges.Where(e => (types & AdjacencyTypes.OUTGOING) != 0 && e.SourcePort.Owner == owner ||
                         (types & AdjacencyTypes.INCOMING) != 0 && e.TargetPort.Owner == owner).ToList();
  }

  public static class GraphExtensions
  {
    public static INode GetSourceNode(this IEdge edge) => edge.SourcePort.Owner;
    public static INode GetTargetNode(this IEdge edge) => edge.TargetPort.Owner;

    /// <summary>The group hierarchy of a graph made by <see cref="DefaultGraph"/> (a folding view's is its master's view).</summary>
    public static IGroupedGraph GetGroupedGraph(this IGraph graph) => graph is DefaultGraph defaultGraph ? defaultGraph.Grouping : (graph as FoldingViewGraph)?.Grouping;
  }

  #region Mappers

  public interface IMapper<TKey, TValue>
  {
    TValue this[TKey key] { get; set; }
  }

  public class Mapper<TKey, TValue> : IMapper<TKey, TValue>
  {
    private readonly Dictionary<TKey, TValue> myValues = new Dictionary<TKey, TValue>();
    public TValue DefaultValue { get; set; }
    public void SetValue(TKey key, TValue value) => this[key] = value;
    public void Clear() => myValues.Clear();

    public TValue this[TKey key]
    {
      get => key != null && myValues.TryGetValue(key, out var value) ? value : DefaultValue;
      set => myValues[key] = value;
    }
  }

  public interface IMapperRegistry
  {
    IMapper<TKey, TValue> GetMapper<TKey, TValue>(object tag);
    void AddMapper<TKey, TValue>(object tag, IMapper<TKey, TValue> mapper);

    /// <summary>Registers a new mapper under the tag and returns it.</summary>
    IMapper<TKey, TValue> AddMapper<TKey, TValue>(object tag);
    void RemoveMapper(object tag);
  }

  internal class MapperRegistry : IMapperRegistry
  {
    private readonly Dictionary<object, object> myMappers = new Dictionary<object, object>();
    public IMapper<TKey, TValue> GetMapper<TKey, TValue>(object tag) => myMappers.TryGetValue(tag, out var mapper) ? mapper as IMapper<TKey, TValue> : null;
    public void AddMapper<TKey, TValue>(object tag, IMapper<TKey, TValue> mapper) => myMappers[tag] = mapper;

    public IMapper<TKey, TValue> AddMapper<TKey, TValue>(object tag)
    {
      var mapper = new Mapper<TKey, TValue>();
      myMappers[tag] = mapper;
      return mapper;
    }
    public void RemoveMapper(object tag) => myMappers.Remove(tag);
  }

  #endregion

  #region Grouping

  public interface INodeHierarchy<T>
  {
    IEnumerable<T> GetChildren(T parent);
    T GetParent(T child);
  }

  /// <summary>The group structure of a graph: which node is a group, and which nodes each holds.</summary>
  public interface IGroupedGraph
  {
    IGraph Graph { get; }
    bool EnforceGrouping { get; set; }
    INodeHierarchy<INode> Hierarchy { get; }
    void GroupNodes(INode groupNode, IEnumerable<INode> children);
    void SetParent(INode node, INode parent);
    bool IsGroupNode(INode node);
  }

  internal sealed class GroupedGraph : IGroupedGraph, INodeHierarchy<INode>
  {
    private readonly Dictionary<INode, INode> myParents = new Dictionary<INode, INode>();
    private readonly HashSet<INode> myGroups = new HashSet<INode>();

    public GroupedGraph(IGraph graph) { Graph = graph; }

    public IGraph Graph { get; }
    public bool EnforceGrouping { get; set; } = true;
    public INodeHierarchy<INode> Hierarchy => this;

    public void GroupNodes(INode groupNode, IEnumerable<INode> children)
    {
      myGroups.Add(groupNode);
      foreach (var child in children) SetParent(child, groupNode);
    }

    public void SetParent(INode node, INode parent)
    {
      if (parent == null) myParents.Remove(node);
      else
      {
        myGroups.Add(parent);
        myParents[node] = parent;
      }
    }

    public bool IsGroupNode(INode node) => myGroups.Contains(node);
    public INode GetParent(INode child) => child != null && myParents.TryGetValue(child, out var parent) ? parent : null;
    public IEnumerable<INode> GetChildren(INode parent) =>
      parent == null ? Graph.Nodes.Where(x => GetParent(x) == null).ToList() : myParents.Where(x => x.Value == parent).Select(x => x.Key).ToList();

    internal void RemoveNode(INode node)
    {
      myParents.Remove(node);
      myGroups.Remove(node);
      foreach (var child in GetChildren(node)) myParents.Remove(child);
    }
  }

  #endregion
}
