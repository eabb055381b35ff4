namespace JetBrains.Profiler.Profile
{
  public enum AlertSeverity
  {
    Info,
    Warning,
    Error,

    /// <summary>The name the Unity coverage service's alerts give a warning.</summary>
    Warn = Warning
  }

  public partial class MessageInfo
  {
    public MessageInfo(int processId, string message, AlertSeverity severity)
    {
      ProcessId = processId;
      Message = message;
      Severity = severity;
    }

    public int ProcessId { get; }
    public string Message { get; }
    public AlertSeverity Severity { get; }

    public override string ToString() => $"{Severity} {ProcessId}: {Message}";
  }

  /// <summary>The questions a profiling asks its user.</summary>
  public interface IHostUI
  {
    bool ShowYesNo(string id, string message, bool defaultButton);
  }
}
