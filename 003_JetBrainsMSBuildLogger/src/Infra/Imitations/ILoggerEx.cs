/*
 * ILogger extensions that format an error message, log an assertion as an
 * InvalidOperationException, or log a message at VERBOSE level.
 */
using System;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
  internal static class ILoggerEx
  {
    internal static void Error(this ILogger il, Exception ex, string text, object arg0)
    {
      il.Error(ex, string.Format(text, arg0));
    }

    internal static void LogAssertion(this ILogger il, string text)
    {
      il.Error(new InvalidOperationException(text));
    }

    internal static void Verbose(this ILogger il, string text)
    {
      il.LogMessage(LoggingLevel.VERBOSE, text);
    }
  }
}
