// Stand-in for the IDE platform's theming (JetBrains.Application.UI.Components.Theming: live colours): a property
// holding a theme colour of the current theme, updated when the theme changes, for a lifetime.
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Components.Theming
{
  public static class ThemingEx
  {
    public static IProperty<ThemedColor> CreateLiveColor(this ITheming theming, Lifetime lifetime, ThemeColor color)
    {
      var property = new Property<ThemedColor>(lifetime, "LiveColor." + color, new ThemedColor(theming.GetCurrentColorTheme().GetGDIColor(color)));
      theming.ColorThemeChanged.Advise(lifetime, () => property.Value = new ThemedColor(theming.GetCurrentColorTheme().GetGDIColor(color)));
      return property;
    }
  }
}
