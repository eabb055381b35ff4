namespace JetBrains.Profiler.Configuration
{
  /// <summary>
  /// One profiling configuration, as the sessions and the configuration editor hand it on.
  /// </summary>
  public class ProfileConfiguration
  {
  }
}
