using JetBrains.Application.Progress;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface
{
  /// <summary>
  /// Starts a program under the coverage profiler.
  /// </summary>
  public interface IProfilerLauncher
  {
    /// <summary>
    /// The handler gets the profiling's results (alerts, snapshots, the end); viewer, host UI and progress may be null.
    /// </summary>
    IMeasureProfilingInstance StartProfiling(ICoverageConfiguration configuration, IProfilerResultsHandler resultsHandler,
      ICustomProfilingViewer customViewer, IHostUI hostUI, IProgressIndicator progressIndicator);
  }
}

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface
{
  /// <summary>
  /// A results handler that takes the coverage snapshots the profiling writes.
  /// </summary>
  public interface ICoverageResultsHandler : IProfilerResultsHandler
  {
    void OnSnapshotDone(Profiler.Profile.SnapshotDoneEventArgs args, ProfileeProcessInfo processInfo);
  }
}
