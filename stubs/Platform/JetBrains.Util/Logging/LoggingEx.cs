// Stand-in for the maker's logging library (JetBrains.Util.Logging extensions): quiet exception logging and the
// log of a property's changes.
using System;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Util.Logging
{
  public static class LoggingEx
  {
    /// <summary>Logs the exception at verbose level only.</summary>
    public static void LogExceptionSilently(this ILogger logger, Exception exception) =>
      logger.Log(LoggingLevel.VERBOSE, exception.Message, exception);

    /// <summary>Logs each new value of the property while the lifetime lives.</summary>
    public static void LogChanges<T>(this IProperty<T> property, Lifetime lifetime, ILogger logger)
    {
      property.Change.Advise(lifetime, args => logger.Verbose("{0}: {1} -> {2}", property.Id, args.HasOld ? (object) args.Old : "<none>", args.New));
    }
  }
}
