// Stand-in for the IDE platform's UI application (JetBrains.Application.UI.Components.IUIApplication,
// IUIApplicationSimple, UIApplication): what the UI controls reach the IDE through — theming, settings, locks and
// threading, the main window, its branding and whether the application is active. Plain: it holds the services given
// to it; its window is active.
using JetBrains.Application.Settings;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components.Theming;

namespace JetBrains.Application.UI.Components
{
  public interface IUIApplicationSimple
  {
    ITheming Theming { get; }
    IThreading Threading { get; }
    IMainWindow MainWindow { get; }
  }

  public interface IUIApplication : IUIApplicationSimple
  {
    ISettingsStore Settings { get; }
    IShellLocks ShellLocks { get; }
    bool IsInternalMode { get; }

    JetBrains.Application.BuildScript.Application.IWindowBranding WindowBranding { get; }

    /// <summary>Whether the application's window is the active one.</summary>
    JetBrains.DataFlow.IProperty<bool> IsApplicationActive { get; }
  }

  public class UIApplication : IUIApplication
  {
    public ITheming Theming { get; set; } = new UITheming();
    public IThreading Threading { get; set; } = new ShellThreading();
    public ISettingsStore Settings { get; set; } = new SettingsStore();
    public IShellLocks ShellLocks { get; set; } = new ShellLocks();
    public bool IsInternalMode { get; set; }
    public JetBrains.DataFlow.IProperty<bool> IsApplicationActive { get; } = new JetBrains.DataFlow.Property<bool>(JetBrains.Lifetimes.Lifetime.Eternal, "IsApplicationActive", true);
    public IMainWindow MainWindow { get; set; }
    public JetBrains.Application.BuildScript.Application.IWindowBranding WindowBranding { get; set; } =
      new JetBrains.Application.BuildScript.Application.WindowBranding();
  }
}
