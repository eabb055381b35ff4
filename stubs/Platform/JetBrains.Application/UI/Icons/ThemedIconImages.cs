// Stand-in for the IDE platform's icon images (JetBrains.Application.UI.Icons.Images): a theme's image of an
// icon, loaded on demand, and the image itself. The renderer is plain: it gives a blank GDI+ bitmap of the
// image's size at the asked resolution, not the drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using JetBrains.Util.Interop;

namespace JetBrains.Application.UI.Icons.Images
{
  public sealed class ThemedIconThemeImage
  {
    private readonly Func<TiImage> myLoad;

    public ThemedIconThemeImage(string themeAspectValue, Func<TiImage> load)
    {
      ThemeAspectValue = themeAspectValue;
      myLoad = load;
    }

    /// <summary>The theme's name, such as "Color", "Gray" or "GrayDark".</summary>
    public string ThemeAspectValue { get; }

    public TiImage LoadImage() => myLoad();
  }

  public sealed class TiImage
  {
    /// <param name="width">The width in device-independent pixels (at 96 dpi).</param>
    /// <param name="height">The height in device-independent pixels.</param>
    public TiImage(int width, int height)
    {
      Width = width;
      Height = height;
    }

    public int Width { get; }

    public int Height { get; }
  }

  public static class TiImageGdipRendering
  {
    /// <summary>A bitmap of the image's size scaled from 96 dpi to <paramref name="resolution"/>.</summary>
    public static Bitmap ToGdipBitmap(this TiImage image, DpiResolution resolution)
    {
      var width = (int)Math.Round(image.Width * resolution.DpiX / 96);
      var height = (int)Math.Round(image.Height * resolution.DpiY / 96);
      var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
      bitmap.SetResolution((float)resolution.DpiX, (float)resolution.DpiY);
      return bitmap;
    }
  }
}
