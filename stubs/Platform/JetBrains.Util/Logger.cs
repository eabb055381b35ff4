// Stand-in for the maker's logging library (JetBrains.Util.ILogger, Logger): named loggers that pass their
// messages to the attached listeners; warnings and errors also go to standard error.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.Util
{
  /// <summary>
  /// Named loggers, one cached per category under a shared lock, pass a message on when its level
  /// is no more detailed than the global Level, or than a lifetime-bound category level that covers
  /// the logger's category (the same name, a name below it after a dot, or "" for all). A passed
  /// message goes to a copy of the listener list taken under the lock, so listeners may attach or
  /// detach meanwhile. Messages at WARN or a lower level also go to standard error. Lifetime-bound
  /// listeners get only their category's messages and are detached and disposed when the lifetime
  /// ends.
  /// </summary>
  public enum LoggingLevel
  {
    OFF = 0,
    FATAL = 1,
    ERROR = 2,
    WARN = 3,
    INFO = 4,
    VERBOSE = 5,
    TRACE = 6,
  }

  public interface ILogger
  {
    string Category { get; }
    bool IsEnabled(LoggingLevel level);
    void Log(LoggingLevel level, string message, Exception exception = null);
  }

  public interface ILogListener
  {
    void Write(ILogger logger, LoggingLevel level, string message, Exception exception);
  }

  public static class Logger
  {
    private static readonly object ourLock = new object();
    private static readonly List<ILogListener> ourListeners = new List<ILogListener>();
    private static readonly Dictionary<string, ILogger> ourLoggers = new Dictionary<string, ILogger>();

    /// <summary>The most detailed level that is passed on; raised to see trace output.</summary>
    public static LoggingLevel Level { get; set; } = LoggingLevel.INFO;

    public static ILogger GetLogger(Type type) => GetLogger(type.FullName);

    public static ILogger GetLogger<T>() => GetLogger(typeof(T));

    public static ILogger GetLogger(string category)
    {
      lock (ourLock)
      {
        if (!ourLoggers.TryGetValue(category, out var logger))
          ourLoggers[category] = logger = new CategoryLogger(category);
        return logger;
      }
    }

    public static void AttachListener(ILogListener listener)
    {
      lock (ourLock) ourListeners.Add(listener);
    }

    public static void DetachListener(ILogListener listener)
    {
      lock (ourLock) ourListeners.Remove(listener);
    }

    /// <summary>While the lifetime lives, the listener that the factory makes gets the messages of the category
    /// and of its sub-categories ("" for all); then it is detached and disposed. The id names the listener.</summary>
    public static void AttachListener(Lifetime lifetime, Func<ILogListener> factory, string category, string id)
    {
      var listener = factory();
      var filter = new CategoryFilter(listener, category);
      AttachListener(filter);
      lifetime.OnTermination(() =>
      {
        DetachListener(filter);
        (listener as IDisposable)?.Dispose();
      });
    }

    private static readonly List<KeyValuePair<string, LoggingLevel>> ourCategoryLevels = new List<KeyValuePair<string, LoggingLevel>>();

    /// <summary>While the lifetime lives, loggers of the category and of its sub-categories pass on messages up to
    /// the level, whatever <see cref="Level"/> is.</summary>
    public static void SetCategoryLevel(Lifetime lifetime, string category, LoggingLevel level)
    {
      var entry = new KeyValuePair<string, LoggingLevel>(category, level);
      lock (ourLock) ourCategoryLevels.Add(entry);
      lifetime.OnTermination(() =>
      {
        lock (ourLock) ourCategoryLevels.Remove(entry);
      });
    }

    private static bool IsInCategory(string loggerCategory, string category) =>
      category.Length == 0 || loggerCategory == category || loggerCategory.StartsWith(category + ".", StringComparison.Ordinal);

    private static bool IsCategoryEnabled(string loggerCategory, LoggingLevel level)
    {
      lock (ourLock)
        foreach (var entry in ourCategoryLevels)
          if (level <= entry.Value && IsInCategory(loggerCategory, entry.Key))
            return true;
      return false;
    }

    private sealed class CategoryFilter : ILogListener
    {
      private readonly ILogListener myListener;
      private readonly string myCategory;

      public CategoryFilter(ILogListener listener, string category)
      {
        myListener = listener;
        myCategory = category ?? "";
      }

      public void Write(ILogger logger, LoggingLevel level, string message, Exception exception)
      {
        if (IsInCategory(logger.Category, myCategory))
          myListener.Write(logger, level, message, exception);
      }
    }

    public static void LogException(Exception exception) => GetLogger("Exceptions").Error(exception);

    /// <summary>Logs the exception at verbose level only.</summary>
    public static void LogExceptionSilently(Exception exception) => GetLogger("Exceptions").Verbose(exception.ToString());

    public static void LogException(string message, Exception exception) => GetLogger("Exceptions").Error(exception, message);

    public static void LogError(string message) => GetLogger("Errors").Error(message);

    public static void LogError(string format, params object[] args) => LogError(string.Format(format, args));

    public static void LogMessage(string message) => GetLogger("Messages").Info(message);

    public static void LogMessage(string format, params object[] args) => GetLogger("Messages").Info(string.Format(format, args));

    public static void LogMessage(LoggingLevel level, string message) => GetLogger("Messages").Log(level, message);

    public static void Assert(bool condition, string message)
    {
      if (!condition) GetLogger("Assertions").Error("Assertion failed: " + message);
    }

    public static void Fail(string message) => GetLogger("Assertions").Error("Assertion failed: " + message);

    public static void Fail(string format, params object[] args) => Fail(string.Format(format, args));

    /// <summary>Runs the action; an exception is dropped.</summary>
    public static void CatchIgnore(Action action)
    {
      try
      {
        action();
      }
      catch (Exception)
      {
      }
    }

    public static void Catch(Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        LogException(e);
      }
    }

    public static T Catch<T>(Func<T> action)
    {
      try
      {
        return action();
      }
      catch (Exception e)
      {
        LogException(e);
        return default(T);
      }
    }

    /// <summary>The function's value; the default given where it throws (logged quietly).</summary>
    public static T CatchSilent<T>(Func<T> action, T defaultValue)
    {
      try
      {
        return action();
      }
      catch (Exception e)
      {
        GetLogger("Exceptions").Verbose(e.ToString());
        return defaultValue;
      }
    }

    public static void CatchSilent(Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        GetLogger("Exceptions").Verbose(e.ToString());
      }
    }

    private sealed class CategoryLogger : ILogger
    {
      public CategoryLogger(string category)
      {
        Category = category;
      }

      public string Category { get; }

      public bool IsEnabled(LoggingLevel level) => level <= Level || IsCategoryEnabled(Category, level);

      public void Log(LoggingLevel level, string message, Exception exception = null)
      {
        if (!IsEnabled(level)) return;
        ILogListener[] listeners;
        lock (ourLock) listeners = ourListeners.ToArray();
        foreach (var listener in listeners)
          listener.Write(this, level, message, exception);
        if (level <= LoggingLevel.WARN)
          Console.Error.WriteLine("{0} [{1}] {2}{3}", level, Category, message, exception == null ? "" : Environment.NewLine + exception);
      }
    }
  }

  public static class LoggerEx
  {
    /// <summary>Runs the action; an exception is dropped.</summary>
    public static void CatchIgnore(this ILogger logger, Action action) => Logger.CatchIgnore(action);

    public static bool IsTraceEnabled(this ILogger logger) => logger.IsEnabled(LoggingLevel.TRACE);
    public static bool IsVerboseEnabled(this ILogger logger) => logger.IsEnabled(LoggingLevel.VERBOSE);

    public static void Trace(this ILogger logger, string message) => logger.Log(LoggingLevel.TRACE, message);
    public static void Trace(this ILogger logger, string format, params object[] args) => Write(logger, LoggingLevel.TRACE, format, args);
    public static void Verbose(this ILogger logger, string message) => logger.Log(LoggingLevel.VERBOSE, message);
    public static void Verbose(this ILogger logger, string format, params object[] args) => Write(logger, LoggingLevel.VERBOSE, format, args);
    public static void Info(this ILogger logger, string message) => logger.Log(LoggingLevel.INFO, message);
    public static void Info(this ILogger logger, string format, params object[] args) => Write(logger, LoggingLevel.INFO, format, args);
    public static void Info<T>(this ILogger logger, string format, T arg) => Write(logger, LoggingLevel.INFO, format, new object[] {arg});
    public static void Info<T1, T2>(this ILogger logger, string format, T1 arg1, T2 arg2) => Write(logger, LoggingLevel.INFO, format, new object[] {arg1, arg2});
    public static void Warn(this ILogger logger, string message) => logger.Log(LoggingLevel.WARN, message);
    public static void Warn(this ILogger logger, string format, params object[] args) => Write(logger, LoggingLevel.WARN, format, args);
    public static void Warn(this ILogger logger, Exception exception, string message = null) => logger.Log(LoggingLevel.WARN, message ?? exception.Message, exception);
    public static void Error(this ILogger logger, string message) => logger.Log(LoggingLevel.ERROR, message);
    public static void Error(this ILogger logger, string format, params object[] args) => Write(logger, LoggingLevel.ERROR, format, args);
    public static void Error(this ILogger logger, Exception exception, string message = null) => logger.Log(LoggingLevel.ERROR, message ?? exception.Message, exception);
    public static void Error(this ILogger logger, Exception exception, string format, params object[] args) => logger.Log(LoggingLevel.ERROR, string.Format(format, args), exception);
    public static void LogMessage(this ILogger logger, LoggingLevel level, string message) => logger.Log(level, message);
    public static void LogException(this ILogger logger, Exception exception) => logger.Error(exception);
    public static void LogException(this ILogger logger, string message, Exception exception) => logger.Error(exception, message);
    public static void LogException(this ILogger logger, LoggingLevel level, Exception exception) => logger.Log(level, exception.Message, exception);

    public static void Catch(this ILogger logger, Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        logger.Error(e);
      }
    }

    public static void CatchSilent(this ILogger logger, Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        logger.Verbose(e.ToString());
      }
    }

    private static void Write(ILogger logger, LoggingLevel level, string format, object[] args)
    {
      if (!logger.IsEnabled(level)) return;
      logger.Log(level, args == null || args.Length == 0 ? format : string.Format(format, args));
    }
  }
}
