// Stand-in for the yFiles styles and label models (yWorks.yFiles.UI.Drawing, yWorks.yFiles.UI.LabelModels): how
// nodes, edges and labels look. A style keeps the values it is given; nothing is rendered here.
using System.Windows.Media;

namespace yWorks.yFiles.UI.Drawing
{
  public interface INodeStyle { }
  public interface IEdgeStyle { }
  public interface ILabelStyle { }

  public enum ShapeNodeShape { Rectangle, RoundRectangle, Ellipse, Triangle, Diamond }

  public class ShapeNodeStyle : INodeStyle
  {
    public ShapeNodeShape Shape { get; set; }
    public Pen Pen { get; set; }
    public Brush Brush { get; set; }
  }

  public enum ArrowType { None, Default, DefaultLight, Simple, Short, Diamond, Circle, Triangle, Transparent }

  public interface IArrow { }

  public class DefaultArrow : IArrow
  {
    public static IArrow None { get; } = new DefaultArrow {Type = ArrowType.None};
    public ArrowType Type { get; set; }
    public Pen Pen { get; set; }
    public Brush Brush { get; set; }
    public double CropLength { get; set; }

    public static IArrow Create(ArrowType type, Brush brush) => new DefaultArrow {Type = type, Brush = brush};
    public static IArrow Create(ArrowType type, Pen pen, Brush brush) => new DefaultArrow {Type = type, Pen = pen, Brush = brush};
  }

  public class PolylineEdgeStyle : IEdgeStyle
  {
    public Pen Pen { get; set; }
    public IArrow SourceArrow { get; set; } = DefaultArrow.None;
    public IArrow TargetArrow { get; set; } = DefaultArrow.None;
    public double SmoothBends { get; set; }
  }

  public class SimpleLabelStyle : ILabelStyle
  {
    public Typeface Typeface { get; set; }
    public double FontSize { get; set; } = 12;
    public Brush TextBrush { get; set; }
    public Brush BackgroundBrush { get; set; }
    public Pen BackgroundPen { get; set; }
  }
}

namespace yWorks.yFiles.UI.LabelModels
{
  public interface ILabelModelParameter { }

  /// <summary>Places a label at a position inside its node.</summary>
  public class InteriorLabelModel
  {
    public enum Position { Center, North, East, South, West, NorthEast, NorthWest, SouthEast, SouthWest }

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
    public static ILabelModelParameter South { get; } = new Parameter(Position.South);
  }
}
