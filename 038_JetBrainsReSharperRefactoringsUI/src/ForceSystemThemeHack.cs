/*
 * Builds a theme manager with no color fillers, bound to the given lifetime, and copies its
 * current color theme into the element's resource dictionary.
 */
using System.Windows;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.DataFlow;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class ForceSystemThemeHack
  {
    public static void Apply(Lifetime lifetime, IThreading threading, FrameworkElement frameworkElement)
    {
      var themeManager = new ThemeManager(lifetime, threading, new ViewableCollection<IThemeColorFiller>(lifetime));
      themeManager.GetCurrentColorTheme().PopulateResourceDictionary(frameworkElement.Resources);
    }
  }
}
