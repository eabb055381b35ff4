// Stand-in for the yFiles layout engine (yWorks.yFiles.Layout): a layouter works on a layout graph copied from a
// graph, and the result is written back. The engine is not rebuilt: layouters keep their settings, and a layout
// keeps the nodes where they are.
using yWorks.yFiles.UI.Model;

namespace yWorks.yFiles.Layout
{
  public interface ILayouter
  {
    bool CanLayout(LayoutGraph graph);
    void DoLayout(LayoutGraph graph);
  }

  /// <summary>The graph a layouter runs on.</summary>
  public class LayoutGraph
  {
    public LayoutGraph(IGraph graph) { Graph = graph; }
    public IGraph Graph { get; }
  }

  public class CopiedLayoutIGraph : LayoutGraph
  {
    public CopiedLayoutIGraph(IGraph graph) : base(graph) { }
    public void CommitLayoutToOriginalGraph() { }
  }

  public enum LayoutOrientation
  {
    TopToBottom = 0, TOP_TO_BOTTOM = TopToBottom,
    LeftToRight = 1, LEFT_TO_RIGHT = LeftToRight,
    BottomToTop = 2, BOTTOM_TO_TOP = BottomToTop,
    RightToLeft = 3, RIGHT_TO_LEFT = RightToLeft
  }

  public static class LayoutExtensions
  {
    /// <summary>Runs the layouter on a copy of the graph and writes the result back.</summary>
    public static void ApplyLayout(this IGraph graph, ILayouter layouter)
    {
      var copy = new CopiedLayoutIGraph(graph);
      if (layouter.CanLayout(copy)) layouter.DoLayout(copy);
      copy.CommitLayoutToOriginalGraph();
    }
  }
}
