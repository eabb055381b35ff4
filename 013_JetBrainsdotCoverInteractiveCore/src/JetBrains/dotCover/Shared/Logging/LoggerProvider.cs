using JetBrains.Application;
using JetBrains.Util;

namespace JetBrains.dotCover.Shared.Logging
{
  /// <summary>
  /// The coverage loggers, one category under "JetBrains.dotCover".
  /// </summary>
  [ShellComponent]
  public class LoggerProvider : ILoggerProvider
  {
    public ILogger GetLogger(string category) => Logger.GetLogger("JetBrains.dotCover." + category);
  }
}
