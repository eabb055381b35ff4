// Stand-in for the IDE's parameter info (JetBrains.ReSharper.Feature.Services.ParameterInfo.Theming): a theme's colour
// for a parameter info colour. Plain: the tooltip's colours.
using System.Drawing;
using JetBrains.Application.UI.Components.Theming;

namespace JetBrains.ReSharper.Feature.Services.ParameterInfo.Theming
{
  public static class ParameterInfoThemeColorEx
  {
    public static Color GetGDIColor(this ColorTheme theme, ParameterInfoThemeColor color) =>
      theme.GetGDIColor(color == ParameterInfoThemeColor.ParameterInfoInactiveBackground ? ThemeColor.TooltipBackground : ThemeColor.TooltipForeground);
  }
}
