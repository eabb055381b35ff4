/*
 * Manages the process's file logging and exposes a logger that redirects MSBuild events into it.
 * Initialize applies the log configuration, stores the main log path and sets the INFO level.
 * ChangeVerbosity replaces the main file listener by terminating its lifetime and defining a new
 * one. Additional listeners live under per-id lifetimes until RemoveAdditionalLogger terminates
 * them. The current verbosity is static state shared with RedirectingLogger.
 */
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Build.Framework;


namespace JetBrains.Platform.MsBuild.TaskCommon
{
  public static class LoggerService
  {
    public static readonly Microsoft.Build.Framework.ILogger RedirectingLogger = new InternalRedirectingLogger();

    /// <summary>
    /// Starts at the enum default, Quiet, so the INFO request from Initialize always differs from
    /// it and installs the main file listener.
    /// </summary>
    private static LoggerVerbosity ourVerbosity;
    private static readonly Dictionary<int,LifetimeDefinition> ourAdditionalLoggerLifetimes = new Dictionary<int, LifetimeDefinition>();
    
    private static LifetimeDefinition ourMainLoggerLifetime;
    private static MsBuildPath ourLoggerPath;

    public static void Initialize(string loggerPath)
    {
      LogManager.Instance.SetConfig(new LogConfigModel(), omnipresentOnly:false);
      ourLoggerPath = new MsBuildPath(loggerPath);
      ChangeVerbosity(RdLoggingLevel.INFO);
    }

    public static void ChangeVerbosity(RdLoggingLevel loggingLevel)
    {
      var verbosity = GetLoggerVerbosity(loggingLevel);
      // Only the mapped verbosity is compared. A change between levels with the same mapping, such
      // as ERROR to WARN, returns here and keeps the current listener and its level.
      if (ourVerbosity == verbosity)
        return;

      ourVerbosity = verbosity;
      if (ourMainLoggerLifetime != null)
        ourMainLoggerLifetime.Terminate();
      ourMainLoggerLifetime = Lifetime.Define();

      // The new lifetime is defined even when no file is logged, so the next change still has a
      // lifetime to terminate.
      if (ourLoggerPath.IsEmpty)
        return;
      var filePath = FileSystemPath.TryParse(ourLoggerPath.FullPath);
      if (filePath.IsNullOrEmpty())
        return;
      var fileEventListener = new FileLogEventListener(filePath, false)
      {
        Layout = new PatternLayout("%d{HH:mm:ss.fff} |%l| %-16c{1}| %M%n")
      };
      LogManager.Instance.AddOmnipresentLogger(ourMainLoggerLifetime.Lifetime, fileEventListener, GetLoggingLevel(loggingLevel));
    }

    public static void AddAdditionalLogger(int id, RdAdditionalLogger loggerInfo)
    {
      var loggerPath = new MsBuildPath(loggerInfo.Path);
      if (loggerPath.IsEmpty)
        return;

      var lifetimeDefinition = Lifetime.Define();
      // Dictionary.Add throws for an id that is already registered, so an id must be removed
      // before it is reused.
      ourAdditionalLoggerLifetimes.Add(id, lifetimeDefinition);

      var filePath = FileSystemPath.TryParse(loggerPath.FullPath);
      if (filePath.IsNullOrEmpty())
        return;

      var fileEventListener = new FileLogEventListener(filePath, false)
      {
        Layout = new PatternLayout("%-16c{1}| %M%n")
      };
      LogManager.Instance.AddOmnipresentLogger(lifetimeDefinition.Lifetime, fileEventListener, GetLoggingLevel(loggerInfo.LoggingLevel));
    }

    public static void RemoveAdditionalLogger(int id)
    {
      var lifetimeDefinition = ourAdditionalLoggerLifetimes.GetValueSafe(id);
      if (lifetimeDefinition != null)
      {
        ourAdditionalLoggerLifetimes.Remove(id);
        lifetimeDefinition.Terminate();
      }
    }

    private static LoggerVerbosity GetLoggerVerbosity(RdLoggingLevel loggingLevel)
    {
      switch (loggingLevel)
      {
        case RdLoggingLevel.OFF: return LoggerVerbosity.Quiet;
        case RdLoggingLevel.FATAL:
        case RdLoggingLevel.ERROR:
        case RdLoggingLevel.WARN:
          return LoggerVerbosity.Minimal;
        case RdLoggingLevel.INFO:
          return LoggerVerbosity.Normal;
        case RdLoggingLevel.VERBOSE:
        case RdLoggingLevel.TRACE:
          return LoggerVerbosity.Diagnostic;
        default: throw new ArgumentOutOfRangeException("loggingLevel", loggingLevel, null);
      }
    }

    private static LoggingLevel GetLoggingLevel(RdLoggingLevel loggingLevel)
    {
      // Maps by name, ignoring case, so each RdLoggingLevel name must also exist in LoggingLevel.
      // WARN becomes LoggingLevel.WARN, and an unknown name makes Enum.Parse throw.
      return (LoggingLevel)Enum.Parse(typeof(LoggingLevel), loggingLevel.ToString(), true);
    }



    private class InternalRedirectingLogger : Microsoft.Build.Framework.ILogger
    {
      private readonly JetBrains.Util.ILogger myLogger;

      public InternalRedirectingLogger()
      {
        myLogger = Logger.GetLogger("MsBuild");
      }

      public void Initialize(IEventSource eventSource)
      {
        eventSource.AnyEventRaised += EventSourceOnAnyEventRaised;
      }

      void EventSourceOnAnyEventRaised(object sender, BuildEventArgs buildEventArgs)
      {
        // Error events are logged at ERROR, and everything else, warnings included, at VERBOSE.
        var loggingLevel = buildEventArgs is BuildErrorEventArgs ? LoggingLevel.ERROR : LoggingLevel.VERBOSE;
        myLogger.LogMessage(loggingLevel, buildEventArgs.Message);
      }

      public void Shutdown()
      {
      }

      public LoggerVerbosity Verbosity
      {
        get { return ourVerbosity; }
        // Verbosity follows LoggerService's static setting and cannot be set through this logger.
        set { throw new NotSupportedException(); }
      }

      public string Parameters { get; set; }
    }
  }
}
