// Stand-in for the maker's utility library (JetBrains.Util.Logging.ILoggerEx): logging calls made through the
// static class rather than as extension methods.
using System;

namespace JetBrains.Util.Logging
{
  public static class ILoggerEx
  {
    public static bool IsTraceEnabled(ILogger logger) => logger.IsEnabled(LoggingLevel.TRACE);
    public static void Trace(ILogger logger, string message) => logger.Log(LoggingLevel.TRACE, message);
    public static void Trace(ILogger logger, string format, params object[] args) => LoggerEx.Trace(logger, format, args);
    public static void Warn(ILogger logger, string message) => logger.Log(LoggingLevel.WARN, message);
    public static void Error(ILogger logger, string message) => logger.Log(LoggingLevel.ERROR, message);
    public static void Error(ILogger logger, Exception exception, string message) => logger.Log(LoggingLevel.ERROR, message, exception);
  }
}
