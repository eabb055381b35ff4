// Stand-in for the IDE platform's colour themes (JetBrains.Application.UI.Components.Theming.IColorThemeManager):
// whether the current theme is dark. Interface only: the host that implements it is not rebuilt.
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Components.Theming
{
  public interface IColorThemeManager
  {
    IProperty<bool> IsDarkTheme(Lifetime lifetime);
  }
}
