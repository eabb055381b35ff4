/*
 * Draws a RichTextBlock as a tree cell with no images, hit-test targets or tooltip. Every
 * data-taking method casts its data argument to RichTextBlock, so any other cell value throws
 * InvalidCastException. Sizing and drawing come from the block's own GetSize and Draw.
 */
using System.Collections.Generic;
using System.Drawing;
using JetBrains.Application.UI.Controls;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class CellRendererRichTextBlock : ICellRenderer
  {
    public IEnumerable<IconId> GetImages(object data)
    {
      return EmptyList<IconId>.InstanceList;
    }

    /// <summary>
    /// Takes the width from the block's measured size but keeps the height of the given bounds. For
    /// example, a 120x16 block in a 300x20 cell gives a 120x20 rectangle at the cell's location.
    /// </summary>
    public Rectangle GetTextBounds(Graphics graphics, Rectangle bounds, object data, JetBrains.UI.RenderParams renderParams)
    {
      var richTextBlock = (RichTextBlock) data;
      var size = richTextBlock.GetSize(graphics, renderParams);
      return new Rectangle(bounds.Location, new Size(size.Width, bounds.Height));
    }

    public void Render(Graphics graphics, Rectangle bounds, object data, JetBrains.UI.RenderParams renderParams,
      bool isAnimationSupported)
    {
      var richTextBlock = (RichTextBlock) data;
      richTextBlock.Draw(graphics, bounds, renderParams);
    }

    public Size Measure(Graphics graphics, object data, JetBrains.UI.RenderParams renderParams)
    {
      var richTextBlock = (RichTextBlock) data;
      return richTextBlock.GetSize(graphics, renderParams);
    }

    /// <summary>
    /// The cell reports nothing to hit: an empty rectangle through the out parameter and a null
    /// result.
    /// </summary>
    public object HitTest(Graphics graphics, Point point, Rectangle bounds, object data, JetBrains.UI.RenderParams renderParams,
      out Rectangle hitRect)
    {
      hitRect = Rectangle.Empty;
      return null;
    }

    /// <summary>
    /// An empty rectangle with a null painter below means no tooltip is offered for these cells.
    /// </summary>
    public Rectangle GetToolTipRectangle(Graphics graphics, Rectangle bounds, object data,
      JetBrains.UI.RenderParams renderParams)
    {
      return Rectangle.Empty;
    }

    public IWindowlessControl GetToolTipPainter(object data, JetBrains.UI.RenderParams renderParams)
    {
      return null;
    }

    /// <summary>
    /// Returns the block's plain text, without its formatting.
    /// </summary>
    public string GetText(object data)
    {
      var richTextBlock = (RichTextBlock) data;
      return richTextBlock.Text;
    }
  }
}
