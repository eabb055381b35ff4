// Stand-in for the yFiles image export (yWorks.Canvas.IO): writes a canvas's content to a PNG stream. Painting is not
// rebuilt: the image has the bounds' size and is filled with the background.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using yWorks.Canvas.Geometry.Structs;

namespace yWorks.Canvas.IO
{
  /// <summary>The bounds of the content to export.</summary>
  public class FixedContentBoundsProviderBase
  {
    public FixedContentBoundsProviderBase(RectD bounds) { Bounds = bounds; }
    public RectD Bounds { get; }
  }

  public class PngExporter
  {
    private readonly FixedContentBoundsProviderBase myBoundsProvider;

    public PngExporter(FixedContentBoundsProviderBase boundsProvider) { myBoundsProvider = boundsProvider; }

    public string OutputFormat { get; set; } = "image/png";
    public Brush Background { get; set; }
    public double Scale { get; set; } = 1;

    public void Export(CanvasControl canvas, Stream stream)
    {
      var bounds = myBoundsProvider.Bounds;
      var width = Math.Max(1, (int) Math.Ceiling(bounds.Width * Scale));
      var height = Math.Max(1, (int) Math.Ceiling(bounds.Height * Scale));
      var visual = new DrawingVisual();
      using (var context = visual.RenderOpen())
        context.DrawRectangle(Background ?? Brushes.White, null, new Rect(0, 0, width, height));
      var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
      bitmap.Render(visual);
      var encoder = new PngBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(bitmap));
      encoder.Save(stream);
    }
  }
}
