// Stand-in for the IDE platform's geometry helpers (JetBrains.UI.Rects): a rectangle from its edges, never of
// negative size.
using System;
using System.Drawing;

namespace JetBrains.UI
{
  public static class Rects
  {
    public static Rectangle FromLtrbNonnegative(int left, int top, int right, int bottom) =>
      Rectangle.FromLTRB(left, top, Math.Max(left, right), Math.Max(top, bottom));
  }
}
