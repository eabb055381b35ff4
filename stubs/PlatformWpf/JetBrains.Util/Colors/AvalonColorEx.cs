// Stand-in for the maker's utility library (JetBrains.Util.Colors: a GDI+ colour as a WPF colour).
namespace JetBrains.Util.Colors
{
  public static class AvalonColorEx
  {
    public static System.Windows.Media.Color ToAvalonColor(this System.Drawing.Color color) =>
      System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
  }
}
