/*
 * Keeps test runners already running under the coverage profiler and hands out one per request.
 * TryTake removes the first runner whose framework and platform match, then constructs a new
 * runner for the requested configuration and adds it, so each request restocks the pool even when
 * it finds nothing. All runners are killed and dropped when the pool's lifetime ends.
 */
namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
  using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
  using JetBrains.Lifetimes;
  using JetBrains.ProjectModel;
  using JetBrains.ReSharper.TaskRunnerFramework;
  using JetBrains.Util;

  /// <summary>
  /// Keeps one runner started ahead for each framework and platform that was asked for: the first request starts
  /// one for the next, and each runner handed out is replaced.
  /// </summary>
  [SolutionComponent]
  internal class PreloadedCoverageTaskRunnersPool : IPreloadedCoverageTaskRunnersPool
  {
    private readonly ILogger myLogger = Logger.GetLogger(typeof(PreloadedCoverageTaskRunnersPool));
    private readonly ITaskRunner myTaskRunner;
    private readonly IConfigurationFactory myConfigurationFactory;
    private readonly TaskRunnerAgentEventsListenerInterceptor myAgentEventsListenerInterceptor;
    private readonly IProfilerLauncher myProfilerLauncher;
    private readonly string myLogFolder;
    /// <summary>
    /// A list of pairs searched linearly; every access is under a lock on the list itself.
    /// </summary>
    private readonly List<KeyValuePair<PreloadedCoverageTaskRunnerConfiguration, IPreloadedCoverageTaskRunner>> myRunners =
      new List<KeyValuePair<PreloadedCoverageTaskRunnerConfiguration, IPreloadedCoverageTaskRunner>>();

    public PreloadedCoverageTaskRunnersPool(Lifetime lifetime, ITaskRunner taskRunner, IConfigurationFactory configurationFactory,
      TaskRunnerAgentEventsListenerInterceptor agentEventsListenerInterceptor, IProfilerLauncher profilerLauncher)
    {
      myTaskRunner = taskRunner;
      myConfigurationFactory = configurationFactory;
      myAgentEventsListenerInterceptor = agentEventsListenerInterceptor;
      myProfilerLauncher = profilerLauncher;
      // A new folder per pool, named by a fresh Guid, tied to the pool's lifetime and shared by
      // all runners it starts.
      myLogFolder = TemporaryDirectoriesHelper.CreateTemporaryDirectory(lifetime, RelativePath.Empty.Combine("CoverageTaskRunnerLogs").Combine(Guid.NewGuid().ToString()));
      lifetime.OnTermination(() =>
      {
        lock (myRunners)
        {
          foreach (var runner in myRunners)
            runner.Value.ProfilingInstance.KillAllCores();
          myRunners.Clear();
        }
      });
    }

    public IPreloadedCoverageTaskRunner TryTake(PreloadedCoverageTaskRunnerConfiguration configuration)
    {
      IPreloadedCoverageTaskRunner taken = null;
      lock (myRunners)
      {
        // Filters, NGen use and environment are not compared, so a runner started with earlier
        // filters still matches; Equals also handles a null framework id.
        var index = myRunners.FindIndex(runner => Equals(runner.Key.TargetFrameworkId, configuration.TargetFrameworkId) &&
                                                  runner.Key.TargetPlatform == configuration.TargetPlatform);
        if (index >= 0)
        {
          taken = myRunners[index].Value;
          myRunners.RemoveAt(index);
        }
      }

      // Built outside the lock. Example: the first request for a framework finds nothing and
      // returns null, but starts a runner; the second request takes that runner and starts
      // another.
      try
      {
        var next = new PreloadedCoverageTaskRunner(configuration, myTaskRunner, myConfigurationFactory, myAgentEventsListenerInterceptor, myProfilerLauncher, myLogFolder);
        lock (myRunners) myRunners.Add(new KeyValuePair<PreloadedCoverageTaskRunnerConfiguration, IPreloadedCoverageTaskRunner>(configuration, next));
      }
      catch (Exception e)
      {
        // A failed start is only logged; a runner taken above is still returned.
        myLogger.Warn(e, "Failed to preload a coverage task runner");
      }

      return taken;
    }
  }
}
