// Stand-in for the yFiles geometry (yWorks.Canvas.Geometry.Structs, yWorks.Canvas.Geometry): points, sizes,
// rectangles and insets in double precision, and the point and rectangle interfaces of layouts.
using System;

namespace yWorks.Canvas.Geometry.Structs
{
  public struct PointD
  {
    public PointD(double x, double y) { X = x; Y = y; }
    public PointD(IPoint point) : this(point.X, point.Y) { }
    public double X { get; set; }
    public double Y { get; set; }
    public override string ToString() => $"({X}, {Y})";
  }

  public struct SizeD
  {
    public SizeD(double width, double height) { Width = width; Height = height; }
    public double Width { get; set; }
    public double Height { get; set; }
    public override string ToString() => $"{Width} x {Height}";
  }

  public struct InsetsD
  {
    public InsetsD(double all) : this(all, all, all, all) { }
    public InsetsD(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    public double Left { get; set; }
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
  }

  public struct RectD
  {
    public RectD(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double MaxX => X + Width;
    public double MaxY => Y + Height;
    public PointD Center => new PointD(X + Width / 2, Y + Height / 2);
    public PointD TopLeft => new PointD(X, Y);
    public bool IsEmpty => Width < 0 || Height < 0;
    public static RectD Empty => new RectD(0, 0, -1, -1);
    public bool Contains(PointD p) => p.X >= X && p.Y >= Y && p.X <= MaxX && p.Y <= MaxY;

    public static RectD Add(RectD a, RectD b)
    {
      if (a.IsEmpty) return b;
      if (b.IsEmpty) return a;
      var x = Math.Min(a.X, b.X);
      var y = Math.Min(a.Y, b.Y);
      return new RectD(x, y, Math.Max(a.MaxX, b.MaxX) - x, Math.Max(a.MaxY, b.MaxY) - y);
    }

    public override string ToString() => $"[{X}, {Y}, {Width}, {Height}]";
  }
}

namespace yWorks.Canvas.Geometry
{
  using Structs;

  /// <summary>A point's current values.</summary>
  public interface IPoint
  {
    double X { get; }
    double Y { get; }
  }

  /// <summary>A rectangle's current values.</summary>
  public interface IRectangle
  {
    double X { get; }
    double Y { get; }
    double Width { get; }
    double Height { get; }
  }

  /// <summary>A rectangle that keeps the values it is given.</summary>
  public class Rectangle : IRectangle
  {
    public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
    public Rectangle(PointD location, SizeD size) : this(location.X, location.Y, size.Width, size.Height) { }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public bool Contains(PointD point) => new RectD(X, Y, Width, Height).Contains(point);
    public void Set(RectD r) { X = r.X; Y = r.Y; Width = r.Width; Height = r.Height; }
  }
}

namespace yWorks.Support.Extensions
{
  using yWorks.Canvas.Geometry;
  using yWorks.Canvas.Geometry.Structs;

  public static class RectangleExtensions
  {
    public static RectD ToRectD(this IRectangle rectangle) => new RectD(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
    public static PointD GetCenter(this IRectangle rectangle) => rectangle.ToRectD().Center;
    public static bool Contains(this IRectangle rectangle, PointD point) => rectangle.ToRectD().Contains(point);
  }
}
