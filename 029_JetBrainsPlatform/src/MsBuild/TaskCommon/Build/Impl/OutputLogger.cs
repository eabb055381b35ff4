/*
 * Formats build events with MSBuild's ConsoleLogger and sends each written line to an
 * RdOutputMessage source, tagged with the current console color. The console logger's write,
 * set-color and reset-color callbacks share the myColor field, so a message carries the color last
 * set before it was written. Initialize attaches the console logger to the event source, and
 * Shutdown passes on to it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using Microsoft.Build.Framework;
using Microsoft.Build.Logging;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  public class OutputLogger : Microsoft.Build.Framework.ILogger
  {
    private readonly ISource<RdOutputMessage> myOutputSink;
    private readonly ConsoleLogger myConsoleLogger;

    /// <summary>Last color set by the console logger, or None after a reset.</summary>
    private RdConsoleColor myColor = RdConsoleColor.None;

    private JetBrains.Util.ILogger myLogger;

    public OutputLogger(ISource<RdOutputMessage> outputSink, LoggerVerbosity outputLoggerVerbosity)
    {
      myLogger = JetBrains.Util.Logger.GetLogger("OutputLogger");

      var currentProcess = Process.GetCurrentProcess();
      var processId = currentProcess.Id;
      myLogger.Trace("OutputLogger ctor. Process = {0}. Thread = {1}", processId, Thread.CurrentThread.ManagedThreadId);

      myOutputSink = outputSink;

      // The output verbosity comes from this constructor argument, not from the Verbosity
      // property.
      myConsoleLogger = new ConsoleLogger(outputLoggerVerbosity,
        (string message) => 
        {
          myLogger.Trace(message);
          // The color is read when the line is written, so it reflects the latest set-color or
          // reset callback.
          myOutputSink.Fire(new RdOutputMessage(message, myColor));
        },
        (ConsoleColor color) =>
        {
          if (myLogger.IsTraceEnabled())
            myLogger.Trace("color: " + color);
          // The value is shifted by one, so ConsoleColor.Black (0) becomes 1 and ConsoleColor.Red
          // (12) becomes 13.
          myColor = (RdConsoleColor) (1 + (int) color);
        },
        () =>
        {
          myLogger.Trace("reset color");
          myColor = RdConsoleColor.None;
        });
    }

    public void Initialize(IEventSource eventSource)
    {
      myLogger.Info("OutputLogger Initialize. Process = {0}. Thread = {1}", Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);
      eventSource.AnyEventRaised += (sender, args) =>
      {
      };
      // All of the formatting and output happens through the console logger's subscription to the
      // event source.
      myConsoleLogger.Initialize(eventSource);
    }

    public void Shutdown()
    {
      myLogger.Trace("Shutdown");
      // Shutdown goes to the console logger, which is the only component holding event
      // subscriptions.
      myConsoleLogger.Shutdown();
    }

    public LoggerVerbosity Verbosity { get; set; }
    public string Parameters { get; set; }
  }
}
