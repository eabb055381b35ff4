// Stand-in for the IDE platform's window settings (JetBrains.UI.Settings.PointRelativeToMainWindow): a point kept
// relative to the main window, so that a dialog reopens where it was over the main window. Plain: an offset from the
// owner's top-left corner.
using System.Windows;
using System.Windows.Forms;

namespace JetBrains.UI.Settings
{
  public class PointRelativeToMainWindow
  {
    public PointRelativeToMainWindow(double x, double y)
    {
      X = x;
      Y = y;
    }

    public double X { get; }
    public double Y { get; }

    public static PointRelativeToMainWindow FromScreen(Point point, IWin32Window owner)
    {
      var origin = Origin(owner);
      return new PointRelativeToMainWindow(point.X - origin.X, point.Y - origin.Y);
    }

    public override string ToString() => $"({X}, {Y}) from the main window";

    internal static Point Origin(IWin32Window owner)
    {
      var control = owner == null ? null : Control.FromHandle(owner.Handle);
      return control == null ? new Point(0, 0) : new Point(control.Left, control.Top);
    }
  }

  public static class PointRelativeToMainWindowEx
  {
    /// <summary>The point on the screen; a point never saved is the owner's top-left corner.</summary>
    public static Point ToScreen(this PointRelativeToMainWindow point, IWin32Window owner)
    {
      var origin = PointRelativeToMainWindow.Origin(owner);
      return point == null ? origin : new Point(origin.X + point.X, origin.Y + point.Y);
    }
  }
}
