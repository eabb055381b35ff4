// Stand-in for the IDE platform's UI application and color themes (JetBrains.Application.UI.Components.IUIApplication,
// .Theming.IColorThemeManager): the interactive application's locks, activity and theme. Interfaces only: the host
// that implements them is not rebuilt.
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Components
{
  public interface IUIApplication
  {
    IShellLocks ShellLocks { get; }
    IProperty<bool> IsApplicationActive { get; }
    JetBrains.Application.Settings.ISettingsStore Settings { get; }
    JetBrains.Application.Icons.IThemedIconManager Theming { get; }
  }
}

namespace JetBrains.Application.Icons
{
  /// <summary>Turns icon ids into images of the current theme (the images are in stubs/PlatformIde's GetRawApi).</summary>
  public interface IThemedIconManager
  {
  }
}

namespace JetBrains.Application.UI.Components.Theming
{
  public interface IColorThemeManager
  {
    IProperty<bool> IsDarkTheme(Lifetime lifetime);
  }
}
