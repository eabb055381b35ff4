namespace JetBrains.ProfilingInstance
{
  /// <summary>
  /// Receives what a profiling instance produces.
  /// </summary>
  public interface IProfilerResultsHandler
  {
    /// <summary>
    /// The profiling has ended: the profiled processes have exited or were detached.
    /// </summary>
    void OnProfilingFinished(ExitCodeGetter exitCodeGetter);
  }

  /// <summary>
  /// The exit code of the profiled process, read when asked.
  /// </summary>
  public delegate int ExitCodeGetter();
}
