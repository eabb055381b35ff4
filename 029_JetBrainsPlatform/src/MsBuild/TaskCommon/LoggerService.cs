/*
 * Keeps the process's file logging in step with levels sent from outside. Initialize stores the
 * main log path and registers it at INFO, and ChangeVerbosity re-registers it when the mapped
 * MSBuild verbosity changes. Extra loggers are registered and dropped by integer id. Each
 * registration is bound to a lifetime, and terminating that lifetime undoes it. RedirectingLogger
 * is an MSBuild logger that forwards build events into the shared "MsBuild" log and reports the
 * current verbosity from the same static state.
 */
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using Microsoft.Build.Framework;
using ILogger = Microsoft.Build.Framework.ILogger;
using LoggingLevel = JetBrains.Util.LoggingLevel;

namespace JetBrains.Platform.MsBuild.TaskCommon
{
  public static class LoggerService
  {
    public static readonly ILogger RedirectingLogger = new InternalRedirectingLogger();
    /// <summary>
    /// Maps caller-chosen ids to the lifetimes of extra registrations; a second Add with the same
    /// id throws ArgumentException.
    /// </summary>
    private static readonly Dictionary<int, LifetimeDefinition> ourAdditionalLoggerLifetimes = new Dictionary<int, LifetimeDefinition>();
    /// <summary>
    /// Starts at LoggerVerbosity's default value, Quiet, so Initialize's first call (INFO, mapped
    /// to Normal) differs from it and registers the main logger.
    /// </summary>
    private static LoggerVerbosity ourVerbosity;
    private static LifetimeDefinition ourMainLoggerLifetime;
    private static MsBuildPath ourLoggerPath;

    public static void Initialize(string loggerPath)
    {
      ourLoggerPath = new MsBuildPath(loggerPath);
      ChangeVerbosity(RdLoggingLevel.INFO);
    }

    public static void ChangeVerbosity(RdLoggingLevel loggingLevel)
    {
      var loggerVerbosity = GetLoggerVerbosity(loggingLevel);
      // Compares the mapped verbosity, not the raw level: going from WARN to ERROR gives Minimal
      // both times and returns here, so the main log keeps its WARN registration.
      if (ourVerbosity == loggerVerbosity) return;

      ourVerbosity = loggerVerbosity;
      // Ends the old registration before making a new one, so one main registration is active at a
      // time. Initialize must have run first, because ourLoggerPath is read below.
      ourMainLoggerLifetime?.Terminate();
      ourMainLoggerLifetime = Lifetimes.Define();

      if (ourLoggerPath.IsEmpty) return;
      JetBrains.Util.Logging.Logger.LoggerManager.Register(ourMainLoggerLifetime.Lifetime, ourLoggerPath.ToString(), GetLoggingLevel(loggingLevel));
    }

    public static void AddAdditionalLogger(int id, RdAdditionalLogger loggerInfo)
    {
      var path = new MsBuildPath(loggerInfo.Path);
      // An empty path adds nothing, so no id is stored and a later RemoveAdditionalLogger for that
      // id does nothing.
      if (path.IsEmpty) return;

      var lifetime = Lifetimes.Define();
      ourAdditionalLoggerLifetimes.Add(id, lifetime);
      JetBrains.Util.Logging.Logger.LoggerManager.Register(lifetime.Lifetime, path.FullPath, GetLoggingLevel(loggerInfo.LoggingLevel));
    }

    public static void RemoveAdditionalLogger(int id)
    {
      // Unknown ids give null and are ignored; a found entry is removed from the map before its
      // lifetime is terminated.
      var lifeTime = ourAdditionalLoggerLifetimes.GetValueSafe(id);
      if (lifeTime != null)
      {
        ourAdditionalLoggerLifetimes.Remove(id);
        lifeTime.Terminate();
      }
    }

    private static LoggerVerbosity GetLoggerVerbosity(RdLoggingLevel loggingLevel)
    {
      // Several levels share one verbosity, and any value not listed throws.
      switch (loggingLevel)
      {
        case RdLoggingLevel.OFF:
          return LoggerVerbosity.Quiet;
        case RdLoggingLevel.FATAL:
        case RdLoggingLevel.WARN:
        case RdLoggingLevel.ERROR:
          return LoggerVerbosity.Minimal;
        case RdLoggingLevel.INFO:
          return LoggerVerbosity.Normal;
        case RdLoggingLevel.TRACE:
        case RdLoggingLevel.VERBOSE:
          return LoggerVerbosity.Diagnostic;
        default:
          throw new ArgumentOutOfRangeException(nameof(loggingLevel), loggingLevel, null);
      }
    }

    private static LoggingLevel GetLoggingLevel(RdLoggingLevel loggingLevel)
    {
      // Matches by enum name, ignoring case: RdLoggingLevel.WARN parses to LoggingLevel's WARN
      // member. A name with no match makes Enum.Parse throw ArgumentException.
      return (LoggingLevel) Enum.Parse(typeof (LoggingLevel), loggingLevel.ToString(), true);
    }

    class InternalRedirectingLogger : ILogger
    {
      private readonly JetBrains.Util.ILogger myLogger = JetBrains.Util.Logging.Logger.GetLogger("MsBuild");

      public void Initialize(IEventSource eventSource)
      {
        eventSource.AnyEventRaised += EventSourceOnAnyEventRaised;
      }

      private void EventSourceOnAnyEventRaised(object sender, BuildEventArgs buildEventArgs)
      {
        // Only error events keep ERROR; warnings, messages and status events all log as VERBOSE.
        LoggingLevel level = buildEventArgs is BuildErrorEventArgs ? LoggingLevel.ERROR : LoggingLevel.VERBOSE;
        myLogger.LogMessage(level, buildEventArgs.Message);
      }

      public void Shutdown()
      {
      }

      public LoggerVerbosity Verbosity
      {
        // Reads the service's shared verbosity; it cannot be changed through this logger.
        get { return LoggerService.ourVerbosity; }
        set { throw new NotSupportedException(); }
      }

      public string Parameters { get; set; }
    }    
  }
}
