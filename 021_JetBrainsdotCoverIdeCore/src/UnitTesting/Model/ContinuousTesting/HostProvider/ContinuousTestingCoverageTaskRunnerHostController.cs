/*
 * Lets a continuous-testing run reuse a test runner that is already running under the coverage
 * profiler instead of launching a new one. StartProcess builds a configuration from three things:
 * the target framework of the run's first element, AnyCpu and the current filters. It then asks
 * the pool for a runner; the pool hands back a matching one if it holds one, and starts a
 * replacement either way. A runner taken from the pool gets this run's results handler and is
 * bound to the run. When there is no element, no runner, or binding throws ApplicationException,
 * the base class starts and profiles a fresh process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Application.Processes;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Ide.Core.EvaluationTracker.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.ContinuousTesting.HostProvider
{
  /// <summary>
  /// Continuous testing runs tests again and again: a run takes a runner started ahead under the profiler where one is
  /// ready for its framework, and starts one otherwise; either way the next one is started ahead.
  /// </summary>
  public class ContinuousTestingCoverageTaskRunnerHostController : CoverageTaskRunnerHostController
  {
    private readonly IUnitTestingFiltersProvider myFiltersProvider;
    /// <summary>
    /// Shared pool: each TryTake both hands a runner out and restocks, so every run leaves a runner
    /// ready for the next one.
    /// </summary>
    private readonly IPreloadedCoverageTaskRunnersPool myPreloadedCoverageTaskRunnersPool;

    public ContinuousTestingCoverageTaskRunnerHostController(
      string hostId,
      ILogger logger,
      IUnitTestLaunch launch,
      ProfilerPacketHandler profilerPacketHandler,
      IUnitTestingFiltersProvider filtersProvider,
      ISolutionCoverageWorkspaceController workspaceController,
      ISolutionCoverageThreading solutionCoverageThreading,
      IUnitTestSessionNotificationSinksRegistry notificationSinksRegistry,
      IUnitTestSessionSnapshotGroupsInfoProvider snapshotGroupsInfoProvider,
      IWorkspaceFactory workspaceFactory,
      IEvaluationTrackerFacade evaluationTrackerFacade,
      IConfigurationFactory configurationFactory,
      IConfiguratorFacade configuratorFacade,
      IProfilerLauncher profilerLauncher,
      IPreloadedCoverageTaskRunnersPool preloadedCoverageTaskRunnersPool,
      IContextBoundSettingsStore settingsStore,
      ICoverageHostControllerDebugModeOptions debugModeOptions,
      ICoverageSnapshotManager coverageSnapshotManager,
      ISolutionProcessStartInfoPatcher processStartInfoPatcher,
      IControlKindProvider controlKindProvider,
      IEnumerable<ICoverageTaskRunnerHostControllerExtension> extensions,
      DependencyResolver dependencyResolver,
      IThreading threading)
      : base(hostId, logger, launch, profilerPacketHandler, filtersProvider, workspaceController, solutionCoverageThreading, notificationSinksRegistry,
        snapshotGroupsInfoProvider, workspaceFactory, evaluationTrackerFacade, configurationFactory, configuratorFacade, profilerLauncher,
        settingsStore, debugModeOptions, coverageSnapshotManager, processStartInfoPatcher, controlKindProvider, extensions, dependencyResolver, threading)
    {
      myFiltersProvider = filtersProvider;
      myPreloadedCoverageTaskRunnersPool = preloadedCoverageTaskRunnersPool;
    }

    public override Task StartProcess(IUnitTestRun run, ProcessStartInfo startInfo)
    {
      // Only the first element picks the framework, so a run that mixes frameworks is matched by
      // that one; a run with no elements skips the pool.
      var element = run.Elements.FirstOrDefault();
      if (element != null)
      {
        var configuration = new PreloadedCoverageTaskRunnerConfiguration(element.Id.TargetFrameworkId, TargetPlatform.AnyCpu,
          myFiltersProvider.GetCoverageFilters(), myFiltersProvider.GetAttributeFilters(), false, null);
        // Null when nothing ready matches the framework and platform, as on the first run for a
        // framework; the pool still starts one for the next run.
        var runner = myPreloadedCoverageTaskRunnersPool.TryTake(configuration);
        if (runner != null)
        {
          try
          {
            // Added for the run's lifetime, so each snapshot the runner writes during this run is
            // added to the cumulative coverage under this run.
            runner.ProfilingInstance.AddProfilerResultsHandler(run.Lifetime, CreateResultsHandler(run));
            runner.BindWithRun(run.Id);
            Logger.Info("Run {0} goes on in preloaded runner {1}", run.Id, runner.Id);
            return Task.CompletedTask;
          }
          catch (ApplicationException e)
          {
            // Only ApplicationException is caught here; the run then falls through to starting its
            // own process.
            Logger.Warn(e, "Preloaded runner " + runner.Id + " can't take run " + run.Id);
          }
        }
      }

      return base.StartProcess(run, startInfo);
    }
  }
}
