// Stand-in for the IDE platform's themed icons in WPF (JetBrains.Application.Icons.ThemedIconImage): an icon as a WPF
// image. Plain: the icon's bitmap made into a WPF image.
using System;
using System.Windows;
using System.Windows.Media;
using JetBrains.UI.Icons;

namespace JetBrains.Application.Icons
{
  public class ThemedIconImage
  {
    private readonly IconId myId;

    public ThemedIconImage(IconId id)
    {
      myId = id;
    }

    public ImageSource CurrentImageSource
    {
      get
      {
        using (var bitmap = new ThemedIcon(myId).CurrentGdipBitmapScreenDpi.Clone() as System.Drawing.Bitmap)
          return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty,
            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
      }
    }
  }
}
