using System;

namespace JetBrains.Profiler.Profile
{
  public enum AlertSeverity
  {
    Info,
    Warning,
    Error,

    /// <summary>
    /// The name the Unity coverage service's alerts give a warning.
    /// </summary>
    Warn = Warning
  }

  public class AlertEventArgs : EventArgs
  {
    public AlertEventArgs(string message, AlertSeverity severity)
    {
      Message = message;
      Severity = severity;
    }

    public string Message { get; }
    public AlertSeverity Severity { get; }
  }

  public class LogDoneEventArgs : EventArgs
  {
    public LogDoneEventArgs(string logFile)
    {
      LogFile = logFile;
    }

    public string LogFile { get; }
  }

  /// <summary>
  /// The profiler wrote a snapshot: the index file of its raw data.
  /// </summary>
  public class SnapshotDoneEventArgs : EventArgs
  {
    public SnapshotDoneEventArgs(string snapshotIndexFile)
    {
      SnapshotIndexFile = snapshotIndexFile;
    }

    public string SnapshotIndexFile { get; }
  }
}
