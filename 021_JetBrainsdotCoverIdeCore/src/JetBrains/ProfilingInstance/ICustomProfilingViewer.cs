namespace JetBrains.ProfilingInstance
{
  /// <summary>
  /// A viewer of a profiling in progress, shown instead of the profiler's own.
  /// </summary>
  public interface ICustomProfilingViewer
  {
  }
}
