// Stand-in for the maker's utility library (JetBrains.Util.ExceptionOrigin, exception data and logging extensions):
// where an exception comes from, data attached to it, and the logging calls that take it.
using System;

namespace JetBrains.Util
{
  public enum ExceptionOrigin
  {
    External,
    OuterWorld,
    /// <summary>The operating system or the runtime.</summary>
    System,
    /// <summary>The code of the running product itself.</summary>
    CurrentCodebase,
    /// <summary>Input from outside that is not trusted to be well formed (a file the user gave).</summary>
    ExternalUntrusted
  }

  public static class ExceptionOriginEx
  {
    public static void Warn(this ILogger logger, Exception exception, ExceptionOrigin origin, string message) =>
      logger.Log(LoggingLevel.WARN, $"{message} ({origin})", exception);

    /// <summary>Adds the value to the exception's data under the key, replacing one there; returns the exception.</summary>
    public static TException AddDataUnsafe<TException>(this TException exception, string key, object value) where TException : Exception
    {
      exception.Data[key] = value;
      return exception;
    }

    /// <summary>Runs the function and logs what it throws; the default value then.</summary>
    public static T Catch<T>(this ILogger logger, Func<T> function)
    {
      try
      {
        return function();
      }
      catch (Exception e)
      {
        logger.Error(e);
        return default(T);
      }
    }

    /// <summary>Logs, when disposed, how long it was held.</summary>
    public static IDisposable PerformanceCookie(this ILogger logger, string name) => logger.Verbose().StopwatchCookie(name);
  }
}
