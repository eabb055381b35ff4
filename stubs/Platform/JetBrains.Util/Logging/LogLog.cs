// Stand-in for the maker's logging library (JetBrains.Util.Logging.LogLog): the log of the logging itself, for
// when the loggers can't be trusted (at exit, in failures of the logging); it goes to standard error.
using System;

namespace JetBrains.Util.Logging
{
  public static class LogLog
  {
    public static void Error(string message) => Console.Error.WriteLine("LogLog ERROR: " + message);
  }
}
