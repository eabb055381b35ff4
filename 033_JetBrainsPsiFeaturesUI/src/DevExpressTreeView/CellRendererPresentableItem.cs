/*
 * Adapts IPresentableItem values to the tree view's ICellRenderer contract. Each method casts the
 * untyped cell data to IPresentableItem and hands it to PresentableItemRenderer, along with the
 * theming taken from the injected UI application and the default rasterization resolution.
 * Measuring, text bounds, hit testing and rendering therefore all use the same theming. This keeps
 * layout and drawing consistent for a given item. Tooltips and plain text come directly from the
 * item's rich text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.Icons;
using JetBrains.UI;
using JetBrains.UI.Controls;
using JetBrains.UI.Controls.Utils;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class CellRendererPresentableItem : ICellRenderer
  {
    private readonly IUIApplication myEnvironment;

    public CellRendererPresentableItem(IUIApplication environment)
    {
      myEnvironment = environment;
    }

    public IEnumerable<IconId> GetImages(object data)
    {
      // The cast throws InvalidCastException if the tree hands this renderer any other kind of
      // data, so it must only be registered for IPresentableItem cells.
      var item = (IPresentableItem) data;
      foreach (var imageInfo in item.Images)
      {
        yield return imageInfo.Icon;
      }
    }

    public Rectangle GetTextBounds(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams)
    {
      var item = (IPresentableItem) data;
      var textBounds = PresentableItemRenderer.GetTextBounds(graphics, bounds, item, renderParams, myEnvironment.Theming, RasterizationResolution.Default);
      // Widens the text area by half the padding on each side while leaving the height unchanged;
      // with padding 6 the rectangle grows 3 pixels left and 3 right, 6 wider in total.
      textBounds.Inflate(renderParams.Padding/2, 0);
      return textBounds;
    }

    public void Render(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams, bool isAnimationSupported)
    {
      var item = (IPresentableItem) data;
      if (isAnimationSupported)
      {
        // The animation time is milliseconds scaled to seconds, offset by the item's hash so that
        // different items sit at different animation phases; TickCount 5000 plus hash 1000 gives
        // 6.0.
        PresentableItemRenderer.RenderAnimatedFrame(graphics, item, bounds, renderParams, myEnvironment.Theming, (Environment.TickCount + data.GetHashCode())*.001, RasterizationResolution.Default);
      }
      else
      {
        PresentableItemRenderer.Render(graphics, item, bounds, renderParams, myEnvironment.Theming, RasterizationResolution.Default);
      }
    }

    public Size Measure(Graphics graphics, object data, RenderParams renderParams)
    {
      var item = (IPresentableItem) data;
      return PresentableItemRenderer.Measure(graphics, item, renderParams, myEnvironment.Theming, RasterizationResolution.Default);
    }

    public object HitTest(Graphics graphics, Point point, Rectangle bounds, object data, RenderParams renderParams, [Out] out Rectangle hitRect)
    {
      var item = (IPresentableItem) data;
      return PresentableItemRenderer.HitTest(graphics, point, bounds, item, renderParams, myEnvironment.Theming, out hitRect, RasterizationResolution.Default);
    }

    public Rectangle GetToolTipRectangle(Graphics graphics, Rectangle bounds, object data, RenderParams renderParams)
    {
      var item = (IPresentableItem) data;
      return PresentableItemRenderer.GetRichTextRectangle(graphics, bounds, item, renderParams, myEnvironment.Theming, RasterizationResolution.Default, true);
    }

    // Use the rich text of the presentable item for the tooltip, with a clone of the render params
    public IWindowlessControl GetToolTipPainter(object data, RenderParams renderParams)
    {
      var item = (IPresentableItem) data;
      var controlToolTip = WindowlessControl.Create(item.RichText, renderParams.Clone());
      return controlToolTip;
    }

    public string GetText(object data)
    {
      var item = (IPresentableItem) data;
      // Returns only the plain characters of the rich text, so any formatting is dropped.
      return item.RichText.Text;
    }
  }
}
