/*
 * Bundles a host UI and a launcher UI into one object whose two parts are fixed at construction.
 * It also declares the abstract builder that a host derives to produce that bundle for the shell.
 */
using JetBrains.Profiler.Profile;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public partial class UIComponents
  {
    public UIComponents(IHostUI hostUI, ILauncherUI launcherUI)
    {
      HostUI = hostUI;
      LauncherUI = launcherUI;
    }

    public IHostUI HostUI { get; }
    public ILauncherUI LauncherUI { get; }
  }
}

namespace JetBrains.Profiler.ProfilingSessions.ShellComponents.Sessions
{
  /// <summary>The shell's builder of the profiling's user interface; a host derives it.</summary>
  public abstract class UIComponentsBuilderBase : JetBrains.Profiler.ProfilingSessions.Sessions.IUIComponentsBuilder
  {
    public abstract JetBrains.Profiler.ProfilingSessions.Sessions.UIComponents Build();
  }
}
