// Stand-in for the yFiles styles and label models (yWorks.yFiles.UI.Drawing, yWorks.yFiles.UI.LabelModels): how
// nodes, edges and labels look. A style keeps the values it is given; nothing is rendered here.
using System.Windows.Controls;
using System.Windows.Media;

namespace yWorks.yFiles.UI.Drawing
{
  public interface INodeStyle { }
  public interface IEdgeStyle { }
  public interface ILabelStyle { }

  /// <summary>
  /// This stub has only two shapes; yFiles' ShapeNodeShape also offers ellipse, triangle, diamond
  /// and others.
  /// </summary>
  public enum ShapeNodeShape
  {
    Rectangle,
    RoundRectangle, ROUND_RECTANGLE = RoundRectangle
  }

  public class ShapeNodeStyle : INodeStyle
  {
    public ShapeNodeStyle() { }

    public ShapeNodeStyle(ShapeNodeShape shape, Pen pen, Brush brush)
    {
      Shape = shape;
      Pen = pen;
      Brush = brush;
    }

    public ShapeNodeShape Shape { get; set; }
    public Pen Pen { get; set; }
    public Brush Brush { get; set; }
  }

  public enum ArrowType
  {
    None,
    Default,
    DefaultLight,
    Short, SHORT = Short,
    Diamond,
    Triangle, TRIANGLE = Triangle,
    Transparent
  }

  public interface IArrow { }

  public class DefaultArrow : IArrow
  {
    public static IArrow None { get; } = new DefaultArrow {Type = ArrowType.None};
    public static IArrow Triangle { get; } = new DefaultArrow {Type = ArrowType.Triangle};
    public ArrowType Type { get; set; }
    public Pen Pen { get; set; }
    public Brush Brush { get; set; }
    public double CropLength { get; set; }
    public double Scale { get; set; } = 1;

    public static IArrow Create(ArrowType type, Pen pen, Brush brush, double cropLength = 0, double scale = 1) =>
      new DefaultArrow {Type = type, Pen = pen, Brush = brush, CropLength = cropLength, Scale = scale};
  }

  public class PolylineEdgeStyle : IEdgeStyle
  {
    public PolylineEdgeStyle() { }
    public PolylineEdgeStyle(Pen pen) { Pen = pen; }

    public Pen Pen { get; set; }
    public IArrow TargetArrow { get; set; } = DefaultArrow.None;
    public object Clone() => MemberwiseClone();
  }

  public class SimpleLabelStyle : ILabelStyle
  {
    public SimpleLabelStyle() { }

    public SimpleLabelStyle(Typeface typeface, double fontSize, Brush textBrush)
    {
      Typeface = typeface;
      FontSize = fontSize;
      TextBrush = textBrush;
    }

    public Typeface Typeface { get; set; }
    public double FontSize { get; set; } = 12;
    public Brush TextBrush { get; set; }
    public Brush BackgroundBrush { get; set; }
  }

  /// <summary>The WPF control that shows a node of a template style.</summary>
  public class NodeControl : ContentControl
  {
  }
}

namespace yWorks.yFiles.UI.LabelModels
{
  public interface ILabelModelParameter { }

  /// <summary>Places a label above or below its node.</summary>
  public class SandwichLabelModel
  {
    public double TopOffset { get; set; }

    /// <summary>The parameter for a label at the given side of its node (north or south).</summary>
    public ILabelModelParameter CreateModelParameter(bool north = true) => new SandwichParameter(this, north);

    private sealed class SandwichParameter : ILabelModelParameter
    {
      public SandwichParameter(SandwichLabelModel model, bool north)
      {
        Model = model;
        North = north;
      }

      public SandwichLabelModel Model { get; }
      public bool North { get; }
      public override string ToString() => (North ? "above, offset " + Model.TopOffset : "below");
    }
  }

  /// <summary>Places a label of an edge on one of its segments, at a ratio along it, to a side of it.</summary>
  public class RotatedSliderEdgeLabelModel
  {
    public double Distance { get; set; }
    public double SideOfEdge { get; set; }
    public bool AutoRotation { get; set; } = true;
    public bool SnapOrientation { get; set; }
    public double Rotation { get; set; }

    public ILabelModelParameter CreateModelParameter(int segmentIndex, double segmentRatio) => new SliderParameter(this, segmentIndex, segmentRatio);

    public ILabelModelParameter Create(int segmentIndex, double segmentRatio) => CreateModelParameter(segmentIndex, segmentRatio);

    private sealed class SliderParameter : ILabelModelParameter
    {
      public SliderParameter(RotatedSliderEdgeLabelModel model, int segmentIndex, double segmentRatio)
      {
        Model = model;
        SegmentIndex = segmentIndex;
        SegmentRatio = segmentRatio;
      }

      public RotatedSliderEdgeLabelModel Model { get; }
      public int SegmentIndex { get; }
      public double SegmentRatio { get; }
      public override string ToString() => "segment " + SegmentIndex + " at " + SegmentRatio;
    }
  }

  /// <summary>Places a label at a position inside its node.</summary>
  public class InteriorLabelModel
  {
    /// <summary>
    /// This stub has only four positions, while yFiles' InteriorLabelModel also has south, east,
    /// west and the southern corners.
    /// </summary>
    public enum Position { Center, North, NorthEast, NorthWest }

    private sealed class Parameter : ILabelModelParameter
    {
      public Parameter(Position position) { Position = position; }
      public Position Position { get; }
      public override string ToString() => "Interior " + Position;
    }

    public static ILabelModelParameter Center { get; } = new Parameter(Position.Center);
    public static ILabelModelParameter North { get; } = new Parameter(Position.North);
    public static ILabelModelParameter NorthEast { get; } = new Parameter(Position.NorthEast);
    public static ILabelModelParameter NorthWest { get; } = new Parameter(Position.NorthWest);
  }
}
