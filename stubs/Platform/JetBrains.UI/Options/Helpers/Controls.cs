// Stand-in for the IDE platform's control helpers (JetBrains.UI.Options.Helpers.Controls): drawing with the origin
// moved to a point until the returned cookie is disposed.
using System;
using System.Drawing;

namespace JetBrains.UI.Options.Helpers
{
  public static class Controls
  {
    public static IDisposable PushOrigin(Graphics graphics, Point origin)
    {
      var saved = graphics.Save();
      graphics.TranslateTransform(origin.X, origin.Y);
      return new Restore(graphics, saved);
    }

    private sealed class Restore : IDisposable
    {
      private readonly Graphics myGraphics;
      private readonly System.Drawing.Drawing2D.GraphicsState myState;

      public Restore(Graphics graphics, System.Drawing.Drawing2D.GraphicsState state)
      {
        myGraphics = graphics;
        myState = state;
      }

      public void Dispose() => myGraphics.Restore(myState);
    }
  }
}
