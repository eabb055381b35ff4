// Stand-in for the IDE platform's graphics helpers (JetBrains.Application.UI.Controls.Utils.GraphicsContainer): a
// graphics to measure or draw with — one given, one of a control, or one of the screen — released when disposed if
// it was made here.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JetBrains.Application.UI.Controls.Utils
{
  public interface IGraphicsContainer : IDisposable
  {
    Graphics Graphics { get; }
  }

  public sealed class GraphicsContainer : IGraphicsContainer
  {
    private static readonly Bitmap ourScreen = new Bitmap(1, 1);
    private readonly bool myOwned;

    private GraphicsContainer(Graphics graphics, bool owned)
    {
      Graphics = graphics;
      myOwned = owned;
    }

    public Graphics Graphics { get; }

    public static IGraphicsContainer FromScreen()
    {
      lock (ourScreen) return new GraphicsContainer(Graphics.FromImage(ourScreen), true);
    }

    public static IGraphicsContainer FromControl(Control control) =>
      control.IsHandleCreated ? new GraphicsContainer(control.CreateGraphics(), true) : FromScreen();

    public static IGraphicsContainer FromGraphicsOrControl(Graphics graphics, Control control) =>
      graphics != null ? new GraphicsContainer(graphics, false) : FromControl(control);

    public void Dispose()
    {
      if (myOwned) Graphics.Dispose();
    }
  }
}
