using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface
{
  /// <summary>
  /// A test runner process started under the coverage profiler before a run needs it.
  /// </summary>
  public interface IPreloadedCoverageTaskRunner
  {
    string Id { get; }

    IMeasureProfilingInstance ProfilingInstance { get; }

    /// <summary>
    /// The folder where the runner's symbols are looked for.
    /// </summary>
    string SymbolSearchPath { get; }

    /// <summary>
    /// Lets the run go on in this runner once its agent has connected.
    /// </summary>
    void BindWithRun(string runId);
  }
}
