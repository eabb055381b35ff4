/*
 * MSBuild logger that reuses ConsoleLogger's formatting but sends each written chunk to an output
 * sink instead of the console, together with the color in effect at that moment. The write,
 * setColor and resetColor delegates share the myColor field. A color set by ConsoleLogger
 * therefore applies to all text written after it until a reset sets None.
 */
using System.Diagnostics;
using System.Threading;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Build.Framework;
using Microsoft.Build.Logging;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  // Do not derive from ConsoleLogger, because is tries to take control of threads, adds events, etc.
  public class OutputLogger : Microsoft.Build.Framework.ILogger
  {
    private readonly ISource<RdOutputMessage> myOutputSink;
    private readonly ConsoleLogger myConsoleLogger;

    private JetBrains.Util.ILogger myLogger;
    private RdConsoleColor myColor;

    public OutputLogger(ISource<RdOutputMessage> outputSink, LoggerVerbosity outputLoggerVerbosity)
    {
      myLogger = Logger.GetLogger("OutputLogger");
      var activeProcessId = Process.GetCurrentProcess().Id;

      myLogger.Trace("OutputLogger ctor. Process = {0}. Thread = {1}", activeProcessId, Thread.CurrentThread.ManagedThreadId);

      myOutputSink = outputSink;
      var loggerVerbosity = outputLoggerVerbosity;
      WriteHandler write = message =>
      {
        myLogger.Trace(message);
        myOutputSink.Fire(new RdOutputMessage(message, myColor));
      };
      ColorSetter setColor = color =>
      {
        if (myLogger.IsTraceEnabled())
          myLogger.Trace("color: " + color);

          // ConsoleColor values are shifted by one into RdConsoleColor. For example,
          // ConsoleColor.Red (12) becomes the RdConsoleColor with value 13.
          myColor = (RdConsoleColor) ((int)color + 1);
      };
      ColorResetter resetColor = () =>
      {
        myLogger.Trace("reset color");
        myColor = RdConsoleColor.None;
      };
      // Output detail is fixed by the verbosity passed to the constructor; the public Verbosity
      // property is not handed to ConsoleLogger.
      myConsoleLogger = new ConsoleLogger(loggerVerbosity, write, setColor, resetColor);
    }

    #region ILogger

    public void Initialize(IEventSource eventSource)
    {
      myLogger.Info("OutputLogger Initialize. Process = {0}. Thread = {1}", Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);
      eventSource.AnyEventRaised += (sender, args) =>
      { 
      };
      // Event subscription is delegated to ConsoleLogger, which calls the delegates above as
      // events arrive.
      myConsoleLogger.Initialize(eventSource);
    }

    public void Shutdown()
    {
      myLogger.Trace("Shutdown");
      myConsoleLogger.Shutdown();
    }

    public LoggerVerbosity Verbosity { get; set; }

    public string Parameters { get; set; }

    #endregion
  }
}
