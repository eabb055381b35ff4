using System.Windows.Media;

namespace JetBrains.Common.UI.WPF.Theming
{
  /// <summary>A colour of the light theme and one of the dark, as WPF colours (ARGB kept as numbers, made into colours when read).</summary>
  public sealed class DualThemeColor
  {
    private readonly uint myLight;
    private readonly uint myDark;

    public DualThemeColor(uint lightArgb, uint darkArgb)
    {
      myLight = lightArgb;
      myDark = darkArgb;
    }

    public Color LightColor => FromArgb(myLight);
    public Color DarkColor => FromArgb(myDark);

    private static Color FromArgb(uint argb) => Color.FromArgb((byte) (argb >> 24), (byte) (argb >> 16), (byte) (argb >> 8), (byte) argb);
  }

  public static class WpfColorEx
  {
    /// <summary>The same colour for GDI+.</summary>
    public static System.Drawing.Color ToGDIColor(this Color color) => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
  }
}

namespace JetBrains.Common.Timeline.Framework.Interface.Theming
{
  using JetBrains.Common.UI.WPF.Theming;

  /// <summary>The colours of the profiler's views.</summary>
  public static class TimelineThemeColor
  {
    public static readonly DualThemeColor SystemFrameForeground = new DualThemeColor(0xFF808080, 0xFF8C8C8C);
    public static readonly DualThemeColor KeywordForeground = new DualThemeColor(0xFF000080, 0xFFCC7832);
    public static readonly DualThemeColor PayloadForeground = new DualThemeColor(0xFF00627A, 0xFF6897BB);
    public static readonly DualThemeColor OwnPayloadForeground = new DualThemeColor(0xFF7A3E9D, 0xFF9876AA);
    public static readonly DualThemeColor PayloadWhenExcludedForeground = new DualThemeColor(0xFFB0B0B0, 0xFF5A5A5A);
  }
}

namespace JetBrains.DotTrace.DataStructures.CallTree.TimelinePercentToColorConverterModels
{
  /// <summary>The colour of a share in percent on the light theme: from grey at 0 to red at 100.</summary>
  public static class LightColorConverter
  {
    public static Color Convert(double percents) => PercentColors.Blend(Color.FromRgb(0x80, 0x80, 0x80), Color.FromRgb(0xD0, 0x20, 0x20), percents);
  }

  /// <summary>The colour of a share in percent on the dark theme: from grey at 0 to orange at 100.</summary>
  public static class DarkColorConverter
  {
    public static Color Convert(double percents) => PercentColors.Blend(Color.FromRgb(0x90, 0x90, 0x90), Color.FromRgb(0xFF, 0x80, 0x40), percents);
  }

  internal static class PercentColors
  {
    public static Color Blend(Color from, Color to, double percents)
    {
      var t = System.Math.Max(0, System.Math.Min(100, percents)) / 100;
      return Color.FromRgb((byte) (from.R + (to.R - from.R) * t), (byte) (from.G + (to.G - from.G) * t), (byte) (from.B + (to.B - from.B) * t));
    }
  }
}
