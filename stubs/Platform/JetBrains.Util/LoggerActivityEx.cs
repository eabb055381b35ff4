// Stand-in for the maker's logging library (JetBrains.Util logging extensions): timed activities, and trace
// logging of an exception.
using System;
using System.Diagnostics;

namespace JetBrains.Util
{
  public static class LoggerActivityEx
  {
    /// <summary>Logs at trace level how long the scope took, when it is disposed.</summary>
    public static IDisposable StopwatchCookie(this ILogger logger, string name) =>
      logger is LevelLogger levelLogger
        ? new StopwatchScope(levelLogger.Inner, levelLogger.Level, name)
        : new StopwatchScope(logger, LoggingLevel.TRACE, name);

    /// <summary>The logger bound to the verbose level, for <see cref="StopwatchCookie"/>.</summary>
    public static ILogger Verbose(this ILogger logger) => new LevelLogger(logger, LoggingLevel.VERBOSE);

    /// <summary>The logger bound to the trace level, for <see cref="StopwatchCookie"/>.</summary>
    public static ILogger Trace(this ILogger logger) => new LevelLogger(logger, LoggingLevel.TRACE);

    /// <summary>Runs the calculation, logging at verbose level its start and how long it took; its exception
    /// is logged and passed on.</summary>
    public static T DoCalculation<T>(this ILogger logger, string name, string comment, Func<T> calculation)
    {
      if (logger.IsVerboseEnabled())
        logger.Verbose(comment == null ? name + "..." : name + ": " + comment + "...");
      using (new StopwatchScope(logger, LoggingLevel.VERBOSE, name))
      {
        try
        {
          return calculation();
        }
        catch (Exception e)
        {
          logger.Verbose(name + " failed: " + e.Message);
          throw;
        }
      }
    }

    public static void DoActivity(this ILogger logger, string name, string comment, Action activity) =>
      logger.DoCalculation(name, comment, () =>
      {
        activity();
        return 0;
      });

    public static void Trace(this ILogger logger, Exception exception, string message) => logger.Log(LoggingLevel.TRACE, message, exception);

    public static void Trace(this ILogger logger, Exception exception) => logger.Log(LoggingLevel.TRACE, exception.Message, exception);

    private sealed class LevelLogger : ILogger
    {
      public LevelLogger(ILogger inner, LoggingLevel level)
      {
        Inner = inner;
        Level = level;
      }

      public ILogger Inner { get; }
      public LoggingLevel Level { get; }
      public string Category => Inner.Category;
      public bool IsEnabled(LoggingLevel level) => Inner.IsEnabled(level);
      public void Log(LoggingLevel level, string message, Exception exception = null) => Inner.Log(level, message, exception);
    }

    private sealed class StopwatchScope : IDisposable
    {
      private readonly ILogger myLogger;
      private readonly LoggingLevel myLevel;
      private readonly string myName;
      private readonly Stopwatch myStopwatch = Stopwatch.StartNew();

      public StopwatchScope(ILogger logger, LoggingLevel level, string name)
      {
        myLogger = logger;
        myLevel = level;
        myName = name;
      }

      public void Dispose()
      {
        if (myLogger.IsEnabled(myLevel))
          myLogger.Log(myLevel, myName + " took " + myStopwatch.ElapsedMilliseconds + " ms");
      }
    }
  }
}
