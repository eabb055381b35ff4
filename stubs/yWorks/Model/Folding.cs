// Stand-in for yFiles folding (yWorks.yFiles.UI.Model): a folding manager over a master graph and its views. A view
// shows the master's nodes whose group ancestors are all expanded (the same node objects), the master's edges between
// shown nodes, and one dummy edge for each master edge that ends inside a collapsed group, drawn between the shown
// representatives and styled by the manager's dummy-edge converter. Expanding and collapsing a group changes only the
// view.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.LabelModels;

namespace yWorks.yFiles.UI.Model
{
  public class YItemEventArgs<T> : ItemEventArgs<T>
  {
    public YItemEventArgs(T item) : base(item) { }
  }

  public interface IFolderNodeConverter { }

  public class DefaultFolderNodeConverter : IFolderNodeConverter
  {
    public INodeStyle GroupNodeTemplate { get; set; }
    public bool AutoAdjustGroupBounds { get; set; } = true;
    public SizeD MinimumGroupSize { get; set; }
  }

  public interface IDummyEdgeConverter { }

  public class DefaultDummyEdgeConverter : DummyEdgeConverter
  {
  }

  public class FoldingManager
  {
    public FoldingManager(IGraph masterGraph) { MasterGraph = masterGraph; }

    public IGraph MasterGraph { get; }
    public IFolderNodeConverter FolderNodeConverter { get; set; } = new DefaultFolderNodeConverter();
    public IDummyEdgeConverter DummyEdgeConverter { get; set; } = new DefaultDummyEdgeConverter();

    public IFoldingView CreateFoldingView() => new FoldingView(this);
  }

  public interface IFoldingView
  {
    FoldingManager Manager { get; }
    IGraph Graph { get; }
    IGroupedGraph FoldingGraph { get; }
    INodeHierarchy<INode> Hierarchy { get; }
    void Expand(INode groupNode);
    void Collapse(INode groupNode);
    bool IsExpanded(INode groupNode);
    bool IsGroupNode(INode node);
    INode GetFoldedNode(INode masterNode);

    /// <summary>The view's item for a master node or edge (a dummy edge for an edge that ends in a collapsed group),
    /// or null when the view doesn't show it.</summary>
    IModelItem GetFoldedNode(IModelItem masterItem);

    /// <summary>Whether the view's edge stands for a master edge that ends inside a collapsed group.</summary>
    bool IsForeshortened(IEdge viewEdge);

    /// <summary>Whether the view's edge is a dummy standing for a master edge (see <see cref="IsForeshortened"/>).</summary>
    bool IsDummy(IEdge viewEdge);

    /// <summary>The master edges a view edge stands for: a dummy edge's master, or the edge itself.</summary>
    IList<IEdge> GetMasterEdges(IEdge viewEdge);

    /// <summary>The view's node for a master node: the node itself or its outermost collapsed group; null when the
    /// master graph doesn't hold it.</summary>
    INode FindNearestAncestor(INode masterNode);
    event EventHandler<YItemEventArgs<INode>> GroupCollapsed;
    event EventHandler<YItemEventArgs<INode>> GroupExpanded;
  }

  internal sealed class FoldingView : IFoldingView
  {
    private readonly HashSet<INode> myCollapsed = new HashSet<INode>();
    private readonly FoldingViewGraph myGraph;

    public FoldingView(FoldingManager manager)
    {
      Manager = manager;
      myGraph = new FoldingViewGraph(this);
    }

    public FoldingManager Manager { get; }
    public IGraph Graph => myGraph;
    internal IGroupedGraph MasterGrouping => Manager.MasterGraph.GetGroupedGraph();
    public IGroupedGraph FoldingGraph => MasterGrouping;
    public INodeHierarchy<INode> Hierarchy => MasterGrouping.Hierarchy;
    public event EventHandler<YItemEventArgs<INode>> GroupCollapsed;
    public event EventHandler<YItemEventArgs<INode>> GroupExpanded;

    public void Expand(INode groupNode)
    {
      if (!myCollapsed.Remove(groupNode)) return;
      GroupExpanded?.Invoke(this, new YItemEventArgs<INode>(groupNode));
    }

    public void Collapse(INode groupNode)
    {
      if (!IsGroupNode(groupNode) || !myCollapsed.Add(groupNode)) return;
      GroupCollapsed?.Invoke(this, new YItemEventArgs<INode>(groupNode));
    }

    public bool IsExpanded(INode groupNode) => !myCollapsed.Contains(groupNode);
    public bool IsGroupNode(INode node) => MasterGrouping.IsGroupNode(node);

    /// <summary>The node that stands for a master node in this view: itself, or its outermost collapsed group.</summary>
    public INode GetFoldedNode(INode masterNode)
    {
      if (masterNode == null || !Manager.MasterGraph.Contains(masterNode)) return null;
      INode representative = masterNode;
      for (var parent = MasterGrouping.Hierarchy.GetParent(masterNode); parent != null; parent = MasterGrouping.Hierarchy.GetParent(parent))
        if (myCollapsed.Contains(parent)) representative = parent;
      return representative;
    }

    public IModelItem GetFoldedNode(IModelItem masterItem)
    {
      switch (masterItem)
      {
        case INode node: return GetFoldedNode(node);
        case IEdge edge: return myGraph.Edges.FirstOrDefault(viewEdge => ReferenceEquals(viewEdge, edge) || viewEdge is DummyEdge dummy && ReferenceEquals(dummy.Master, edge));
        default: return null;
      }
    }

    public bool IsForeshortened(IEdge viewEdge) => viewEdge is DummyEdge;

    public bool IsDummy(IEdge viewEdge) => viewEdge is DummyEdge;

    public IList<IEdge> GetMasterEdges(IEdge viewEdge) => new List<IEdge> {viewEdge is DummyEdge dummy ? dummy.Master : viewEdge};

    public INode FindNearestAncestor(INode masterNode) => GetFoldedNode(masterNode);

    internal bool IsShown(INode node) => GetFoldedNode(node) == node;
  }

  internal sealed class DummyEdge : IEdge, ICreateStyleCallback
  {
    public DummyEdge(IEdge master, IPort source, IPort target)
    {
      Master = master;
      SourcePort = source;
      TargetPort = target;
      Style = master.Style;
    }

    public IEdge Master { get; }
    public IPort SourcePort { get; set; }
    public IPort TargetPort { get; set; }
    public IEdgeStyle Style { get; set; }
    public object Tag { get => Master.Tag; set => Master.Tag = value; }
    public IList<ILabel> Labels => Master.Labels;
    public void SetStyle(IEdgeStyle style) => Style = style;
  }

  /// <summary>The graph a folding view shows; changes to master items go to the master graph.</summary>
  internal sealed class FoldingViewGraph : IGraph, IFoldedGraph
  {
    private readonly FoldingView myView;
    private readonly Dictionary<IEdge, DummyEdge> myDummies = new Dictionary<IEdge, DummyEdge>();

    public FoldingViewGraph(FoldingView view) { myView = view; }

    private IGraph Master => myView.Manager.MasterGraph;
    IGraph IFoldedGraph.Graph => this;
    internal IGroupedGraph Grouping => myView.MasterGrouping;
    public IMapperRegistry MapperRegistry { get; } = new MapperRegistry();
    public EdgeDefaults EdgeDefaults => Master.EdgeDefaults;
    public IEnumerable<ILabel> Labels => Nodes.Cast<ILabelOwner>().Concat(Edges).SelectMany(x => x.Labels).ToList();
    public IEnumerable<IModelItem> CollectionModel => Nodes.Cast<IModelItem>().Concat(Edges).Concat(Labels).ToList();

    public IEnumerable<INode> Nodes => Master.Nodes.Where(myView.IsShown).ToList();

    public IEnumerable<IEdge> Edges
    {
      get
      {
        var result = new List<IEdge>();
        foreach (var edge in Master.Edges)
        {
          var source = myView.GetFoldedNode(edge.GetSourceNode());
          var target = myView.GetFoldedNode(edge.GetTargetNode());
          if (source == edge.GetSourceNode() && target == edge.GetTargetNode()) result.Add(edge);
          else if (source != target) result.Add(GetDummy(edge, source, target));
        }
        return result;
      }
    }

    private DummyEdge GetDummy(IEdge master, INode source, INode target)
    {
      if (!myDummies.TryGetValue(master, out var dummy))
      {
        myDummies[master] = dummy = new DummyEdge(master, new SimplePort(source), new SimplePort(target));
        (myView.Manager.DummyEdgeConverter as DummyEdgeConverter)?.CreateDummyEdgeAppearance(dummy, this, dummy, new[] {master});
      }
      if (dummy.SourcePort.Owner != source) dummy.SourcePort = new SimplePort(source);
      if (dummy.TargetPort.Owner != target) dummy.TargetPort = new SimplePort(target);
      return dummy;
    }

    public INode CreateNode() => Master.CreateNode();
    public IEdge CreateEdge(INode source, INode target, IEdgeStyle style = null, object tag = null) => Master.CreateEdge(source, target, style, tag);
    public ILabel AddLabel(ILabelOwner owner, string text) => Master.AddLabel(MasterOf(owner), text);
    public ILabel AddLabel(ILabelOwner owner, ILabelModelParameter parameter, ILabelStyle style, string text, object tag = null) => Master.AddLabel(MasterOf(owner), parameter, style, text, tag);
    public ILabel AddLabel(ILabelOwner owner, ILabelModelParameter parameter, ILabelStyle style, string text, SizeD preferredSize, object tag) => Master.AddLabel(MasterOf(owner), parameter, style, text, preferredSize, tag);
    public void SetBounds(INode node, RectD bounds) => Master.SetBounds(node, bounds);
    public void SetStyle(INode node, INodeStyle style) => Master.SetStyle(node, style);
    public void SetStyle(ILabel label, ILabelStyle style) => Master.SetStyle(label, style);

    public void SetStyle(IEdge edge, IEdgeStyle style)
    {
      if (edge is DummyEdge dummy) dummy.Style = style;
      else Master.SetStyle(edge, style);
    }

    public void Remove(IModelItem item) => Master.Remove(item is DummyEdge dummy ? dummy.Master : item);
    public void Clear() => Master.Clear();

    public bool Contains(IModelItem item)
    {
      switch (item)
      {
        case INode node: return Master.Contains(node) && myView.IsShown(node);
        case IEdge edge: return Edges.Contains(edge);
        case ILabel label: return Contains(label.Owner);
        default: return false;
      }
    }

    public IEnumerable<IEdge> EdgesAt(INode owner, AdjacencyTypes types = AdjacencyTypes.ALL) =>
      Edges.Where(e => (types & AdjacencyTypes.OUTGOING) != 0 && e.SourcePort.Owner == owner ||
                       (types & AdjacencyTypes.INCOMING) != 0 && e.TargetPort.Owner == owner).ToList();

    private static ILabelOwner MasterOf(ILabelOwner owner) => owner is DummyEdge dummy ? dummy.Master : owner;
  }
}
