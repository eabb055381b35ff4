// Stand-in for DevExpress Utils' Windows XP theme painter (DevExpress.Utils.WXPaint): whether visual styles are on.
using System.Windows.Forms.VisualStyles;

namespace DevExpress.Utils.WXPaint
{
  public static class Painter
  {
    public static bool ThemesEnabled => VisualStyleInformation.IsEnabledByUser && VisualStyleInformation.IsSupportedByOS;
  }
}
