// Stand-in for the IDE's parameter info
// (JetBrains.ReSharper.Feature.Services.ParameterInfo.Theming.ParameterInfoThemeColor): the theme colours of the
// parameter info popup, and a theme's colour for each (plain: the tooltip's).
namespace JetBrains.ReSharper.Feature.Services.ParameterInfo.Theming
{
  public enum ParameterInfoThemeColor
  {
    ParameterInfoInactiveBackground,
    ParameterInfoInactiveForeground
  }
}
