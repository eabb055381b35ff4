namespace JetBrains.Profiler.Profile
{
  /// <summary>
  /// One message of a profiling session's log.
  /// </summary>
  public partial class MessageInfo
  {
  }
}
