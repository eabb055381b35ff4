using System;
using System.Threading.Tasks;
using JetBrains.Util;

namespace JetBrains.dotCover.Shared.Logging
{
  public static class AggregatedExceptionLoggerEx
  {
    /// <summary>
    /// Logs each exception an aggregate holds; on the pool unless told to log here.
    /// </summary>
    public static void LogAggregatedException(this ILogger logger, AggregateException exception, bool runInParallel = true)
    {
      if (exception == null) return;
      Action log = () =>
      {
        foreach (var inner in exception.Flatten().InnerExceptions)
          logger.Error(inner);
      };
      if (runInParallel) Task.Run(log);
      else log();
    }
  }
}
