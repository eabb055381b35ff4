namespace JetBrains.ProfilingInstance
{
  /// <summary>
  /// Receives what a profiling instance produces.
  /// </summary>
  public interface IProfilerResultsHandler
  {
  }
}
