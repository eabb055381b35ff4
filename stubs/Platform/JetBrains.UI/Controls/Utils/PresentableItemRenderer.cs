// Stand-in for the IDE platform's presentable-item painting (JetBrains.UI.Controls.Utils.PresentableItemRenderer,
// PresentableItemBlockRenderer): lays out an item as its icons before the text, the text, then its icons after the
// text, each icon at the size its manager measures, with the padding between parts; measures, draws and hit-tests
// that layout.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JetBrains.Application.Icons;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.Icons;

namespace JetBrains.UI.Controls.Utils
{
  public static class PresentableItemRenderer
  {
    private struct Part
    {
      public Rectangle Bounds;
      public PresentableItemImage Image;
    }

    /// <summary>The parts of the item left to right; the text part has no image.</summary>
    private static List<Part> Layout(Graphics graphics, Rectangle bounds, JetBrains.UI.RichText.RichText text,
      IEnumerable<PresentableItemImage> images, RenderParams renderParams, IThemedIconManager iconManager)
    {
      var parts = new List<Part>();
      var left = bounds.Left;
      var all = images.ToList();
      foreach (var image in all.Where(x => x.Placement == ImagePlacement.ImageBeforeText).Concat(new PresentableItemImage[] { null })
                 .Concat(all.Where(x => x.Placement == ImagePlacement.ImageAfterText)))
      {
        var size = image == null ? text.GetSize(graphics, renderParams) : iconManager.Icons[image.Icon].MeasureGdip();
        parts.Add(new Part { Image = image, Bounds = new Rectangle(left, bounds.Top + (bounds.Height - size.Height) / 2, size.Width, size.Height) });
        left += size.Width + renderParams.Padding;
      }
      return parts;
    }

    internal static Size Measure(Graphics graphics, JetBrains.UI.RichText.RichText text, IEnumerable<PresentableItemImage> images,
      RenderParams renderParams, IThemedIconManager iconManager)
    {
      var parts = Layout(graphics, new Rectangle(0, 0, 0, 0), text, images, renderParams, iconManager);
      return new Size(parts.Sum(x => x.Bounds.Width) + renderParams.Padding * (parts.Count - 1), parts.Max(x => x.Bounds.Height));
    }

    internal static void Render(Graphics graphics, JetBrains.UI.RichText.RichText text, IEnumerable<PresentableItemImage> images,
      Rectangle bounds, RenderParams renderParams, IThemedIconManager iconManager)
    {
      foreach (var part in Layout(graphics, bounds, text, images, renderParams, iconManager))
      {
        if (part.Image == null)
          text.Draw(graphics, new Rectangle(part.Bounds.Left, part.Bounds.Top, bounds.Right - part.Bounds.Left, part.Bounds.Height), renderParams);
        else
          graphics.DrawImage(iconManager.Icons[part.Image.Icon].CurrentGdipBitmapScreenDpi, part.Bounds);
      }
    }

    internal static object HitTest(Graphics graphics, Point point, Rectangle bounds, JetBrains.UI.RichText.RichText text,
      IEnumerable<PresentableItemImage> images, RenderParams renderParams, IThemedIconManager iconManager, out Rectangle hitRect)
    {
      foreach (var part in Layout(graphics, bounds, text, images, renderParams, iconManager))
        if (part.Bounds.Contains(point))
        {
          hitRect = part.Bounds;
          return (object) part.Image ?? text;
        }
      hitRect = Rectangle.Empty;
      return null;
    }

    internal static Rectangle TextRectangle(Graphics graphics, Rectangle bounds, JetBrains.UI.RichText.RichText text,
      IEnumerable<PresentableItemImage> images, RenderParams renderParams, IThemedIconManager iconManager) =>
      Layout(graphics, bounds, text, images, renderParams, iconManager).First(x => x.Image == null).Bounds;

    public static Size Measure(Graphics graphics, IPresentableItem item, RenderParams renderParams, IThemedIconManager iconManager,
      RasterizationResolution resolution) =>
      Measure(graphics, item.RichText, item.Images, renderParams, iconManager);

    public static void Render(Graphics graphics, IPresentableItem item, Rectangle bounds, RenderParams renderParams,
      IThemedIconManager iconManager, RasterizationResolution resolution) =>
      Render(graphics, item.RichText, item.Images, bounds, renderParams, iconManager);

    /// <summary>Animated icons are drawn at their current frame; the plain icons here have one frame.</summary>
    public static void RenderAnimatedFrame(Graphics graphics, IPresentableItem item, Rectangle bounds, RenderParams renderParams,
      IThemedIconManager iconManager, double phase, RasterizationResolution resolution) =>
      Render(graphics, item.RichText, item.Images, bounds, renderParams, iconManager);

    /// <summary>The icons and text together, as wide as they are, as high as the bounds.</summary>
    public static Rectangle GetTextBounds(Graphics graphics, Rectangle bounds, IPresentableItem item, RenderParams renderParams,
      IThemedIconManager iconManager, RasterizationResolution resolution) =>
      new Rectangle(bounds.Left, bounds.Top, Measure(graphics, item.RichText, item.Images, renderParams, iconManager).Width, bounds.Height);

    public static object HitTest(Graphics graphics, Point point, Rectangle bounds, IPresentableItem item, RenderParams renderParams,
      IThemedIconManager iconManager, out Rectangle hitRect, RasterizationResolution resolution) =>
      HitTest(graphics, point, bounds, item.RichText, item.Images, renderParams, iconManager, out hitRect);

    /// <summary>Where the text is drawn; with <paramref name="fullHeight"/>, as high as the bounds.</summary>
    public static Rectangle GetRichTextRectangle(Graphics graphics, Rectangle bounds, IPresentableItem item, RenderParams renderParams,
      IThemedIconManager iconManager, RasterizationResolution resolution, bool fullHeight)
    {
      var text = TextRectangle(graphics, bounds, item.RichText, item.Images, renderParams, iconManager);
      return fullHeight ? new Rectangle(text.Left, bounds.Top, text.Width, bounds.Height) : text;
    }

    public static Rectangle GetRichTextRectangle(Graphics graphics, Rectangle bounds, IPresentableItem item, RenderParams renderParams,
      IThemedIconManager iconManager) =>
      GetRichTextRectangle(graphics, bounds, item, renderParams, iconManager, RasterizationResolution.Default, false);
  }

  public static class PresentableItemBlockRenderer
  {
    public static Size Measure(Graphics graphics, PresentableItemBlock item, RenderParams renderParams, IThemedIconManager iconManager) =>
      PresentableItemRenderer.Measure(graphics, item.RichText, item.Images, renderParams, iconManager);

    public static void Render(Graphics graphics, PresentableItemBlock item, Rectangle bounds, RenderParams renderParams,
      IThemedIconManager iconManager) =>
      PresentableItemRenderer.Render(graphics, item.RichText, item.Images, bounds, renderParams, iconManager);

    public static Rectangle GetTextBounds(Graphics graphics, Rectangle bounds, PresentableItemBlock item, RenderParams renderParams,
      IThemedIconManager iconManager) =>
      new Rectangle(bounds.Left, bounds.Top, Measure(graphics, item, renderParams, iconManager).Width, bounds.Height);

    public static object HitTest(Graphics graphics, Point point, Rectangle bounds, PresentableItemBlock item, RenderParams renderParams,
      IThemedIconManager iconManager, out Rectangle hitRect) =>
      PresentableItemRenderer.HitTest(graphics, point, bounds, item.RichText, item.Images, renderParams, iconManager, out hitRect);

    public static Rectangle GetRichTextRectangle(Graphics graphics, Rectangle bounds, PresentableItemBlock item, RenderParams renderParams,
      IThemedIconManager iconManager) =>
      PresentableItemRenderer.TextRectangle(graphics, bounds, item.RichText, item.Images, renderParams, iconManager);
  }
}
