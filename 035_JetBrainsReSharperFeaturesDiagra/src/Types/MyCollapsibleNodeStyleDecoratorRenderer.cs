/*
 * Subclasses the collapsible-node decorator renderer so that the collapse toggle button's
 * foreground is painted with a colour supplied at construction.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using yWorks.Canvas.Drawing;
using yWorks.yFiles.UI.Drawing;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  public class
    MyCollapsibleNodeStyleDecoratorRenderer : CollapsibleNodeStyleDecoratorRenderer
  {
    private readonly Color myColor;

    public MyCollapsibleNodeStyleDecoratorRenderer(Color color)
    {
      myColor = color;
    }

    protected override ToggleButton CreateButton(CanvasVisualContext ctx)
    {
      var toggleButton = base.CreateButton(ctx);
      // A new brush is built on every button creation, and only the foreground is changed; the
      // base renderer sets everything else.
      toggleButton.Foreground = new SolidColorBrush(myColor);
      return toggleButton;
    }
  }
}
