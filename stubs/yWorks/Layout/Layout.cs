// Stand-in for the yFiles layout engine (yWorks.yFiles.Layout and its hierarchic, partial, router, organic and
// orthogonal layouters): a layouter works on a layout graph copied from a graph, and the result is written back.
// The engine is not rebuilt: layouters keep their settings, and a layout keeps the nodes where they are.
using yWorks.yFiles.UI.Model;

namespace yWorks.yFiles.Layout
{
  public interface ILayouter
  {
    void DoLayout(LayoutGraph graph);
  }

  /// <summary>A layouter that keeps everything in place.</summary>
  public abstract class LayouterBase : ILayouter
  {
    public virtual void DoLayout(LayoutGraph graph)
    {
    }
  }

  /// <summary>The graph a layouter runs on.</summary>
  public partial class LayoutGraph
  {
    public LayoutGraph(IGraph graph) { Graph = graph; }
    public IGraph Graph { get; }
  }

  public partial class CopiedLayoutIGraph : LayoutGraph
  {
    public CopiedLayoutIGraph(IGraph graph) : base(graph) { }
    public void CommitLayoutToOriginalGraph() { }
  }

  public enum LayoutOrientation
  {
    TopToBottom = 0,
    BottomToTop = 2, BOTTOM_TO_TOP = BottomToTop
  }

  public static class LayoutExtensions
  {
    /// <summary>Runs the layouter on a copy of the graph and writes the result back.</summary>
    public static void ApplyLayout(this IGraph graph, ILayouter layouter)
    {
      var copy = new CopiedLayoutIGraph(graph);
      layouter.DoLayout(copy);
      copy.CommitLayoutToOriginalGraph();
    }
  }
}

namespace yWorks.yFiles.Layout.Hierarchic
{
  public enum LayoutMode
  {
    FromScratch,
    Incremental, INCREMENTAL = Incremental
  }

  public interface INodePlacer
  {
  }

  public class IncrementalHintsFactory
  {
    public object CreateLayerIncrementallyHint(object item) => item;
    public object CreateSequenceIncrementallyHint(object item) => item;
  }

  /// <summary>The hierarchic layouter that can add items to an existing layout (as the incremental hints say).</summary>
  public class IncrementalHierarchicLayouter : HierarchicLayouter
  {
  }

  public class HierarchicLayouter : LayouterBase
  {
    public static readonly object IncrementalHintsDpKey = "IncrementalHintsDpKey";

    public LayoutOrientation LayoutOrientation { get; set; }
    public LayoutMode LayoutMode { get; set; }
    public bool OrthogonalRouting { get; set; }
    public bool BackLoopRouting { get; set; }
    public double NodeToNodeDistance { get; set; }
    public double MinimumLayerDistance { get; set; }
    public double EdgeToEdgeDistance { get; set; }
    public INodePlacer NodePlacer { get; set; }

    public IncrementalHintsFactory CreateIncrementalHintsFactory() => new IncrementalHintsFactory();
  }
}

namespace yWorks.yFiles.Layout.Hierarchic.Incremental
{
  public class SimplexNodePlacer : Hierarchic.INodePlacer
  {
    public bool BaryCenterMode { get; set; }
    public bool StraightenEdges { get; set; }
    public bool BreakLongSegments { get; set; }
  }
}

namespace yWorks.yFiles.Layout.Partial
{
  public enum PartialLayoutOrientation
  {
    None,
    BottomToTop = 2, BOTTOM_TO_TOP = BottomToTop
  }

  public enum EdgeRoutingStrategy
  {
    Automatic,
    Orthogonal, ORTHOGONAL = Orthogonal
  }

  /// <summary>Lays out the items marked in the graph's partial-node and partial-edge mappers.</summary>
  public class PartialLayouter : LayouterBase
  {
    public static readonly object PartialNodesDpKey = "PartialNodesDpKey";
    public static readonly object PartialEdgesDpKey = "PartialEdgesDpKey";

    public bool FromSketchMode { get; set; }
    public bool AllowAlgorithmSwitching { get; set; }
    public long MaximumDuration { get; set; }
    public EdgeRoutingStrategy EdgeRoutingStrategy { get; set; }
    public PartialLayoutOrientation LayoutOrientation { get; set; }
    public bool OptimizeOrientation { get; set; }
    public bool ConsiderNodeAlignment { get; set; }
    public double MinimalNodeDistance { get; set; }
    public ILayouter EdgeRouter { get; set; }
    public ILayouter CoreLayouter { get; set; }
  }
}

namespace yWorks.yFiles.Layout.Router
{
  public enum Scope
  {
    RouteAllEdges
  }
}

namespace yWorks.yFiles.Layout.Router.Polyline
{
  using Router;

  public enum RoutingStyle
  {
    Default, ROUTING_STYLE_DEFAULT = Default
  }

  public enum BendReductionLevel
  {
    Low,
    Medium, MEDIUM_BEND_REDUCTION = Medium
  }

  public class AestheticCriteria
  {
    public double LocalSpacingCostReduction { get; set; }
    public double TurningsCostWeight { get; set; }
  }

  /// <summary>Which edges the router routes, and how.</summary>
  public class PolylineEdgeRouterScope
  {
    public Scope Mode { get; set; }
    public AestheticCriteria AestheticCriteria { get; } = new AestheticCriteria();
    public double MinimumFirstSegmentLength { get; set; }
    public double MinimumLastSegmentLength { get; set; }
    public double MinimumSourceGap { get; set; }
    public double MinimumTargetGap { get; set; }
    public BendReductionLevel BendReductionLevel { get; set; }

    public static implicit operator PolylineEdgeRouterScope(Scope mode) => new PolylineEdgeRouterScope {Mode = mode};
  }

  public class Grid
  {
  }

  public class EdgeRouter : LayouterBase
  {
    public RoutingStyle RoutingStyle { get; set; }
    public PolylineEdgeRouterScope Scope { get; set; } = new PolylineEdgeRouterScope();
    public double MinimumDistance { get; set; }
    public Grid Grid { get; set; }
    public bool IsOptimizing { get; set; }
    public bool OptimizeLayoutOnly { get; set; }
    public int Threads { get; set; }
  }
}
