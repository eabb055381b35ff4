// Stand-in for the IDE platform's themed icons (JetBrains.Application.Icons.IThemedIconManager, ThemedIcon): the
// icon of an id in the current theme as a GDI+ bitmap. Plain: every icon is drawn as a small framed square in a
// colour of its id, 16 by 16 pixels.
using System.Collections.Generic;
using System.Drawing;
using JetBrains.DataFlow;
using JetBrains.UI.Icons;

namespace JetBrains.Application.Icons
{
  public interface IThemedIconManager
  {
    ThemedIconCollection Icons { get; }
    IProperty<string> CurrentIconTheme { get; }
  }

  public class ThemedIconCollection
  {
    private readonly Dictionary<IconId, ThemedIcon> myIcons = new Dictionary<IconId, ThemedIcon>();

    public ThemedIcon this[IconId id]
    {
      get
      {
        lock (myIcons)
        {
          if (!myIcons.TryGetValue(id, out var icon)) myIcons[id] = icon = new ThemedIcon(id);
          return icon;
        }
      }
    }
  }

  public class ThemedIcon
  {
    private readonly IconId myId;
    private Bitmap myBitmap;

    public ThemedIcon(IconId id) { myId = id; }

    public Bitmap CurrentGdipBitmapScreenDpi => myBitmap ?? (myBitmap = Draw());

    public Bitmap CurrentGdipBitmapNotSure() => CurrentGdipBitmapScreenDpi;

    public Size MeasureGdip() => new Size(16, 16);

    private Bitmap Draw()
    {
      var bitmap = new Bitmap(16, 16);
      var hash = myId?.ToString().GetHashCode() ?? 0;
      using (var graphics = Graphics.FromImage(bitmap))
      using (var brush = new SolidBrush(Color.FromArgb(255, 64 + (hash & 0x7F), 64 + ((hash >> 8) & 0x7F), 64 + ((hash >> 16) & 0x7F))))
      {
        graphics.FillRectangle(brush, 2, 2, 12, 12);
        graphics.DrawRectangle(Pens.DimGray, 2, 2, 11, 11);
      }
      return bitmap;
    }
  }
}
