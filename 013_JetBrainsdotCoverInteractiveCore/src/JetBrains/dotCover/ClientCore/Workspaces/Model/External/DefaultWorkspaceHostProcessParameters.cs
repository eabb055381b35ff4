using System;
using System.Linq;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Util;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.External
{
  /// <summary>
  /// How the external workspace host process is started: in debug mode or not, and the log level it writes at (none
  /// when null), which follows the level its logger is enabled for here.
  /// </summary>
  public class DefaultWorkspaceHostProcessParameters
  {
    private readonly ILogger myLogger;

    public DefaultWorkspaceHostProcessParameters(ILoggerProvider loggerProvider)
    {
      myLogger = loggerProvider.GetLogger("WorkspaceHost");
    }

    public virtual bool DebugModeEnabled => false;

    public virtual LoggingLevel? LogLevel =>
      Enum.GetValues(typeof(LoggingLevel)).Cast<LoggingLevel>()
        .Where(level => level != LoggingLevel.OFF && myLogger.IsEnabled(level))
        .Select(level => (LoggingLevel?) level)
        .Max();
  }
}
