namespace JetBrains.Profiler.Host
{
  /// <summary>
  /// The profiled process that a snapshot was taken of.
  /// </summary>
  public partial class ProfileeProcessInfo
  {
  }
}
