// Stand-in for the IDE platform's cross-framework helpers (JetBrains.Application.UI.CrossFramework): WinForms and WPF
// geometry converted at 96 dots per inch.
using JetBrains.Util.Interop;

namespace JetBrains.Application.UI.CrossFramework
{
  public static class CrossFrameworkEx
  {
    public static System.Windows.Rect ToAvalonRect96(this System.Drawing.Rectangle rect) =>
      rect.IsEmpty ? System.Windows.Rect.Empty : new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height);

    public static System.Drawing.Point ToWinFormsPoint96(this System.Windows.Point point) =>
      new System.Drawing.Point((int) point.X, (int) point.Y);

    public static System.Windows.Point ToAvalonPoint96(this System.Drawing.Point point) => new System.Windows.Point(point.X, point.Y);

    /// <summary>
    /// This and ToAvalonSize ignore the resolution in this stub and pass sizes unscaled; the
    /// platform helpers scale by it.
    /// </summary>
    public static System.Drawing.Size ToWinFormsSize(this System.Windows.Size size, DpiResolution resolution) =>
      new System.Drawing.Size((int) size.Width, (int) size.Height);

    public static System.Windows.Size ToAvalonSize(this System.Drawing.Size size, DpiResolution resolution) =>
      new System.Windows.Size(size.Width, size.Height);
  }
}
