// Stand-in for the yFiles graph algorithms and geometry of layouts (yWorks.yFiles.Algorithms, .Algorithms.Util,
// .Algorithms.Geometry, yWorks.yFiles.Util.Geom) and the layouters that use them (orthogonal, organic, recursive
// group, group bounds): the layout graph's nodes, node maps and data providers, rectangles. The engine is not
// rebuilt: data providers answer what they are asked, layouters keep their settings and leave nodes in place.
using System.Collections.Generic;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Geometry;
using yWorks.yFiles.Util.Geom;

namespace yWorks.yFiles.Algorithms
{
  /// <summary>A graph of the layout engine.</summary>
  public class Graph
  {
  }

  /// <summary>A node of a layout graph.</summary>
  public class Node
  {
  }

  public class NodeList : List<Node>
  {
  }

  /// <summary>A value per item of a layout graph.</summary>
  public interface IDataProvider
  {
    bool GetBool(object dataHolder);
  }

  /// <summary>A map from the layout graph's items to other values (here, the original graph's items).</summary>
  public interface INodeMap
  {
    object Get(object key);
  }
}

namespace yWorks.yFiles.Algorithms.Util
{
  public abstract class DataProviderAdapter : IDataProvider
  {
    public virtual bool GetBool(object dataHolder) => false;
  }
}

namespace yWorks.yFiles.Algorithms.Geometry
{
  public class YRectangle
  {
    public YRectangle(double x, double y, double width, double height)
    {
      X = x;
      Y = y;
      Width = width;
      Height = height;
    }

    public double X { get; }
    public double Y { get; }
    public double Width { get; }
    public double Height { get; }
  }
}

namespace yWorks.yFiles.Util.Geom
{
  public abstract class Rectangle2D
  {
    public abstract double X { get; }
    public abstract double Y { get; }
    public abstract double Width { get; }
    public abstract double Height { get; }

    public class Double : Rectangle2D
    {
      public Double(double x, double y, double width, double height)
      {
        X = x;
        Y = y;
        Width = width;
        Height = height;
      }

      public override double X { get; }
      public override double Y { get; }
      public override double Width { get; }
      public override double Height { get; }
    }
  }
}

namespace yWorks.yFiles.Layout
{
  /// <summary>The layout of a label: its box.</summary>
  public interface ILabelLayout
  {
    object Box { get; }
  }

  public partial class LayoutGraph
  {
    /// <summary>The label layouts of the node; the plain layout graph has none.</summary>
    public object[] GetLabelLayout(Node node) => new object[0];

    public INodeCursor GetNodeCursor() => new ItemCursor();
    public IEdgeCursor GetEdgeCursor() => new ItemCursor();

    private sealed class ItemCursor : INodeCursor, IEdgeCursor
    {
    }
  }

  /// <summary>Walks the nodes of a layout graph.</summary>
  public interface INodeCursor
  {
  }

  /// <summary>Walks the edges of a layout graph.</summary>
  public interface IEdgeCursor
  {
  }

  public static class LayoutTool
  {
    /// <summary>The box around the layouts of the graph's nodes (the cursors are the graph's own here).</summary>
    public static Rectangle2D GetBoundingBox(LayoutGraph graph, INodeCursor nodes, IEdgeCursor edges)
    {
      var first = true;
      double minX = 0, minY = 0, maxX = 0, maxY = 0;
      foreach (var node in graph.Graph.Nodes)
      {
        var layout = node.Layout;
        if (first || layout.X < minX) minX = layout.X;
        if (first || layout.Y < minY) minY = layout.Y;
        if (first || layout.X + layout.Width > maxX) maxX = layout.X + layout.Width;
        if (first || layout.Y + layout.Height > maxY) maxY = layout.Y + layout.Height;
        first = false;
      }
      return new Rectangle2D.Double(minX, minY, maxX - minX, maxY - minY);
    }
  }

  public static class Rectangle2DExtensions
  {
    public static yWorks.Canvas.Geometry.Structs.RectD ToRectD(this Rectangle2D rectangle) =>
      new yWorks.Canvas.Geometry.Structs.RectD(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
  }

  public partial class CopiedLayoutIGraph
  {
    private readonly Dictionary<object, IDataProvider> myDataProviders = new Dictionary<object, IDataProvider>();

    /// <summary>The maps from this graph's items to the original graph's.</summary>
    public INodeMap[] RegisteredNodeMaps => new INodeMap[0];

    public void AddDataProvider(object key, IDataProvider provider) => myDataProviders[key] = provider;
  }
}

namespace yWorks.yFiles.Layout.Grouping
{
  /// <summary>Computes a group's bounds from its children's: here an empty box, as the engine that asks is not rebuilt.</summary>
  public class DefaultGroupBoundsCalculator
  {
    public virtual Rectangle2D CalculateBounds(LayoutGraph graph, Node groupNode, NodeList children) => new Rectangle2D.Double(0, 0, 0, 0);
  }

  public class RecursiveGroupLayouter : LayouterBase
  {
    public RecursiveGroupLayouter()
    {
    }

    public RecursiveGroupLayouter(ILayouter coreLayouter)
    {
      CoreLayouter = coreLayouter;
    }

    public bool ConsiderSketch { get; set; }
    public bool AutoAssignPortCandidates { get; set; }
    public bool ReplacePortConstraints { get; set; }

    public ILayouter CoreLayouter { get; set; }
    public DefaultGroupBoundsCalculator GroupBoundsCalculator { get; set; }
  }
}

namespace yWorks.yFiles.Layout.Orthogonal
{
  public class DirectedOrthogonalLayouter : LayouterBase
  {
    public static readonly object DirectedEdgeDpKey = "DirectedEdgeDpKey";

    public LayoutOrientation LayoutOrientation { get; set; }
    public bool AlignDegreeOneNodes { get; set; }
    public int Grid { get; set; }
  }
}

namespace yWorks.yFiles.Layout.Organic
{
  /// <summary>The organic layouter that balances quality and time.</summary>
  public class SmartOrganicLayouter : LayouterBase
  {
    public double MinimalNodeDistance { get; set; }
    public bool NodeEdgeOverlapAvoided { get; set; }
    public LayoutOrientation LayoutOrientation { get; set; }
    public bool ConsiderNodeLabels { get; set; }
    public bool NodeOverlapsAllowed { get; set; }
    public bool NodeSizeAware { get; set; }
    public double PreferredEdgeLength { get; set; }
    public double CompactnessFactor { get; set; }
    public bool Deterministic { get; set; }
  }
}
