namespace JetBrains.Profiler.Windows
{
  /// <summary>
  /// One environment variable of a profiled process.
  /// </summary>
  public class KeyValueItem
  {
    public string Key { get; set; }
    public string Value { get; set; }
  }
}

namespace JetBrains.Profiler.Windows.Options
{
  /// <summary>
  /// Why a finished profile can't be started again from its session.
  /// </summary>
  public enum ReprofileDisableReason
  {
    None,
    UnitTesting,
  }

  /// <summary>
  /// The options of the profiler's host process.
  /// </summary>
  public class HostOptions
  {
    public ReprofileDisableReason ReprofileDisableReason { get; set; }

    public HostOptions Clone() => (HostOptions) MemberwiseClone();
  }
}
