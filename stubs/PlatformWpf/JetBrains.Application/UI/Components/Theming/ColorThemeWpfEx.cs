// Stand-in for the IDE platform's theming (JetBrains.Application.UI.Components.Theming): a colour theme put into a WPF
// resource dictionary, as a brush per theme colour keyed by the colour's name.
using System;
using System.Windows;
using System.Windows.Media;

namespace JetBrains.Application.UI.Components.Theming
{
  public static class ColorThemeWpfEx
  {
    public static void PopulateResourceDictionary(this ColorTheme theme, ResourceDictionary resources)
    {
      foreach (ThemeColor color in Enum.GetValues(typeof(ThemeColor)))
      {
        var gdi = theme.GetGDIColor(color);
        resources[color.ToString()] = new SolidColorBrush(Color.FromArgb(gdi.A, gdi.R, gdi.G, gdi.B));
      }
    }
  }
}
