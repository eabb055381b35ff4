/*
 * Supplies workspace host process parameters whose log level is gated by the application-wide
 * EnableLogging setting. While logging is off, LogLevel is null; otherwise the base class's level
 * is returned. The setting is read live, so toggling it affects the next LogLevel read.
 */
using JetBrains.Application.Settings;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.Interactive.Core.Workspaces.Model.External;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.RiderPlugin.Backend.Workspaces
{
  [ShellComponent]
  class RiderWorkspaceHostProcessParameters : WorkspaceHostProcessParameters
  {
    private readonly IProperty<bool> myLoggingEnabled;

    public RiderWorkspaceHostProcessParameters(Lifetime lifetime,
      ILoggerProvider loggerProvider,
      ISettingsStore settingsStore)
      : base(lifetime, loggerProvider, settingsStore)
    {
      myLoggingEnabled = settingsStore
        .BindToContextLive(lifetime, ContextRange.ApplicationWide)
        .GetValueProperty<RiderWorkspaceHostProcessSettings, bool>(lifetime, s => s.EnableLogging);
    }

    public override LoggingLevel? LogLevel
    {
      get
      {
        if (!myLoggingEnabled.Value)
        {
          return null;
        }

        return base.LogLevel;
      }
    }
  }
}
