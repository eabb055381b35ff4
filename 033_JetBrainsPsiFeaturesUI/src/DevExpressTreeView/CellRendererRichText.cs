/*
 * Renders a bare RichText value as a cell, measuring and drawing it directly with its own methods.
 * It has no icons, no hit-testable parts and no tooltip, so those members return empty or null
 * results.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using JetBrains.Application.UI.Controls;
using JetBrains.UI;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class CellRendererRichText : ICellRenderer
  {
    public IEnumerable<IconId> GetImages(object data)
    {
      return EmptyList<IconId>.InstanceList; 
    }

    public Rectangle GetTextBounds(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams)
    {
      var text = (RichText) data;
      Size size = text.GetSize(graphics, renderParams);
      // Takes the width from the measured text and the height from the cell: text measuring 80×14
      // inside a cell at (10,5) sized 200×20 gives (10,5,80,20).
      return new Rectangle(bounds.Location, new Size(size.Width, bounds.Height));
    }

    public void Render(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams, bool isAnimationSupported)
    {
      var text = (RichText) data;
      text.Draw(graphics, bounds, renderParams);
    }

    public Size Measure(Graphics graphics, object data, RenderParams renderParams)
    {
      var text = (RichText) data;
      return text.GetSize(graphics, renderParams);
    }

    public object HitTest(Graphics graphics, Point point, Rectangle bounds, object data, RenderParams renderParams, [Out] out Rectangle hitRect)
    {
      // A null result with an empty rectangle means no point in the cell is hit.
      hitRect = Rectangle.Empty;
      return null;
    }

    public Rectangle GetToolTipRectangle(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams)
    {
      // An empty rectangle and a null painter mean this cell never shows a tooltip.
      return Rectangle.Empty;
    }

    public IWindowlessControl GetToolTipPainter(object data, RenderParams renderParams)
    {
      return null;
    }

    public string GetText(object data)
    {
      var text = (RichText) data;
      return text.Text;
    }
  }
}
