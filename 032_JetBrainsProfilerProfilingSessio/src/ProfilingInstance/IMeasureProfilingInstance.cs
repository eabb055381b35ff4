using JetBrains.Lifetimes;

namespace JetBrains.ProfilingInstance
{
  /// <summary>
  /// A started profiling of one program, with the profiler cores of its processes.
  /// </summary>
  public interface IMeasureProfilingInstance
  {
    /// <summary>
    /// The handler gets the instance's results for as long as the lifetime lives.
    /// </summary>
    void AddProfilerResultsHandler(Lifetime lifetime, IProfilerResultsHandler handler);

    /// <summary>
    /// Ends the profiled processes.
    /// </summary>
    void KillAllCores();

    /// <summary>
    /// The profiled program's process; null before it has started.
    /// </summary>
    int? ProcessId { get; }
  }
}
