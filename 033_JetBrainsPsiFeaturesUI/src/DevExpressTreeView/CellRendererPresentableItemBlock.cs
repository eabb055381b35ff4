/*
 * Adapts PresentableItemBlock values to the tree view's ICellRenderer contract. Each method casts
 * the untyped cell data and forwards it to PresentableItemBlockRenderer, together with theming
 * from the injected UI application, so measurement, hit testing and drawing share one look. Unlike
 * the single-item renderer, it passes no rasterization resolution.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.UI;
using JetBrains.UI.Controls;
using JetBrains.UI.Controls.Utils;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class CellRendererPresentableItemBlock : ICellRenderer
  {
    private readonly IUIApplication myEnvironment;

    public CellRendererPresentableItemBlock(IUIApplication environment)
    {
      myEnvironment = environment;
    }

    public IEnumerable<IconId> GetImages(object data)
    {
      var item = (PresentableItemBlock) data;
      // Yields the icons lazily in the block's own order, with one icon per image entry.
      foreach (var imageInfo in item.Images)
        yield return imageInfo.Icon;
    }

    public Rectangle GetTextBounds(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams)
    {
      var item = (PresentableItemBlock) data;
      var textBounds = PresentableItemBlockRenderer.GetTextBounds(graphics, bounds, item, renderParams, myEnvironment.Theming);
      // Adds half the padding on both horizontal sides: padding 4 makes the bounds 2 pixels wider
      // on each side.
      textBounds.Inflate(renderParams.Padding/2, 0);
      return textBounds;
    }

    public void Render(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams, bool isAnimationSupported)
    {
      var item = (PresentableItemBlock) data;
      // Always draws a static frame; the animation flag does not change the output here.
      PresentableItemBlockRenderer.Render(graphics, item, bounds, renderParams, myEnvironment.Theming);
    }

    public Size Measure(Graphics graphics, object data, RenderParams renderParams)
    {
      var item = (PresentableItemBlock) data;
      return PresentableItemBlockRenderer.Measure(graphics, item, renderParams, myEnvironment.Theming);
    }

    public object HitTest(Graphics graphics, Point point, Rectangle bounds, object data, RenderParams renderParams, [Out] out Rectangle hitRect)
    {
      var item = (PresentableItemBlock) data;
      return PresentableItemBlockRenderer.HitTest(graphics, point, bounds, item, renderParams, myEnvironment.Theming, out hitRect);
    }

    public Rectangle GetToolTipRectangle(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams)
    {
      var item = (PresentableItemBlock) data;
      return PresentableItemBlockRenderer.GetRichTextRectangle(graphics, bounds, item, renderParams, myEnvironment.Theming);
    }

    public IWindowlessControl GetToolTipPainter(object data, RenderParams renderParams)
    {
      // The tooltip shows the block's rich text, using a cloned copy of the render params.
      return WindowlessControl.Create(((PresentableItemBlock) data).RichText, renderParams.Clone());
    }

    public string GetText(object data)
    {
      var item = (PresentableItemBlock) data;
      return item.RichText.Text;
    }
  }
}
