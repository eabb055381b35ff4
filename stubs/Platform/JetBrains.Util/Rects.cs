// Stand-in for the IDE platform's geometry helpers (JetBrains.Util.Rects): a rectangle from its edges, never of
// negative size; a rectangle moved (not resized) into an area. Its callers import JetBrains.Util (it stood in
// JetBrains.UI before part 038).
using System;
using System.Drawing;

namespace JetBrains.Util
{
  public static class Rects
  {
    public static Rectangle FromLtrbNonnegative(int left, int top, int right, int bottom) =>
      Rectangle.FromLTRB(left, top, Math.Max(left, right), Math.Max(top, bottom));

    /// <summary>The rectangle moved to lie within the area as far as it fits; its size stays.</summary>
    public static Rectangle AlignWithinNoResize(Rectangle rect, Rectangle area)
    {
      var x = Math.Max(area.Left, Math.Min(rect.Left, area.Right - rect.Width));
      var y = Math.Max(area.Top, Math.Min(rect.Top, area.Bottom - rect.Height));
      return new Rectangle(x, y, rect.Width, rect.Height);
    }
  }
}
