/*
 * Supplies workspace host process parameters and takes the debug mode flag from application-wide
 * settings instead of from the base defaults.
 */
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.Workspaces.Model.External
{
  [ShellComponent]
  public class WorkspaceHostProcessParameters : DefaultWorkspaceHostProcessParameters
  {
    private readonly IContextBoundSettingsStoreLive myContextBoundSettingsStore;

    public WorkspaceHostProcessParameters(Lifetime lifetime, ILoggerProvider loggerProvider, ISettingsStore settingsStore)
      : base(loggerProvider)
    {
      // The store is bound once for the component's lifetime and kept live, so later reads see the
      // current settings.
      myContextBoundSettingsStore = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
    }
    
    /// <summary>
    /// The expression body runs on every access, so a changed setting is seen the next time it is
    /// read.
    /// </summary>
    public override bool DebugModeEnabled => myContextBoundSettingsStore.GetValue((GeneralSettingsKey key) => key.EnableWorkspaceHostDebugInternal);
  }
}
