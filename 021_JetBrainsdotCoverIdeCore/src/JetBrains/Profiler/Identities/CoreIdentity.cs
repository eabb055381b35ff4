namespace JetBrains.Profiler.Identities
{
  /// <summary>
  /// The profiler core of one profiled process.
  /// </summary>
  public class CoreIdentity
  {
    public CoreIdentity(int processId)
    {
      ProcessId = processId;
    }

    public int ProcessId { get; }

    public override string ToString() => "core of process " + ProcessId;
  }
}
