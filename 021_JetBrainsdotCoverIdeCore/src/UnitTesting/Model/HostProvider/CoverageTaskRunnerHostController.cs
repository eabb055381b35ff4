/*
 * Covers test runs: it starts each run's test runner process under the coverage profiler and turns
 * every snapshot the profiler writes into an update of the solution's cumulative snapshot.
 * PrepareForRun binds the solution's coverage workspace, and GetClientControllerInfo names the
 * client controller to load in the runner. StartProcess configures the profiler from the patched
 * start info, the run's control kind settings and the current filters. Snapshots reach
 * AddRunCoverage through a RunResultsHandler; each addition is queued on the cumulative snapshot
 * scheduler, the snapshot is deleted afterwards, and the outcome is reported to the run's session.
 * A run that an extension applies to is passed to that extension at each step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Processes;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Common.UnitTesting.ControlKindProviders;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Ide.Core.EvaluationTracker.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.UnitTesting.ClientController.New;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.ProfilingInstance;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider
{
  /// <summary>
  /// Runs a launch's test runners under the coverage profiler; the runner loads the coverage client controller, which
  /// collects a group of coverage per test task. Each snapshot a runner writes is added to the solution's cumulative
  /// snapshot, its groups credited to the tests they name. A run that an extension applies to (tests run inside
  /// another program) is the extension's.
  /// </summary>
  public class CoverageTaskRunnerHostController : ITaskRunnerHostController
  {
    private readonly IUnitTestingFiltersProvider myFiltersProvider;
    private readonly ISolutionCoverageWorkspaceController myWorkspaceController;
    private readonly ISolutionCoverageThreading mySolutionCoverageThreading;
    private readonly IUnitTestSessionNotificationSinksRegistry myNotificationSinksRegistry;
    private readonly IUnitTestSessionSnapshotGroupsInfoProvider mySnapshotGroupsInfoProvider;
    private readonly IWorkspaceFactory myWorkspaceFactory;
    private readonly IConfigurationFactory myConfigurationFactory;
    private readonly IConfiguratorFacade myConfiguratorFacade;
    private readonly IProfilerLauncher myProfilerLauncher;
    private readonly ICoverageHostControllerDebugModeOptions myDebugModeOptions;
    private readonly ICoverageSnapshotManager myCoverageSnapshotManager;
    private readonly ISolutionProcessStartInfoPatcher myProcessStartInfoPatcher;
    private readonly IControlKindProvider myControlKindProvider;
    /// <summary>
    /// Materialized once in the constructor, so the order in which TryGetExtension searches stays
    /// fixed for the controller's life.
    /// </summary>
    private readonly IReadOnlyList<ICoverageTaskRunnerHostControllerExtension> myExtensions;
    private readonly DependencyResolver myDependencyResolver;

    public CoverageTaskRunnerHostController(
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
      IContextBoundSettingsStore settingsStore,
      ICoverageHostControllerDebugModeOptions debugModeOptions,
      ICoverageSnapshotManager coverageSnapshotManager,
      ISolutionProcessStartInfoPatcher processStartInfoPatcher,
      IControlKindProvider controlKindProvider,
      IEnumerable<ICoverageTaskRunnerHostControllerExtension> extensions,
      DependencyResolver dependencyResolver,
      IThreading threading)
    {
      HostId = hostId;
      Logger = logger;
      Launch = launch;
      myFiltersProvider = filtersProvider;
      myWorkspaceController = workspaceController;
      mySolutionCoverageThreading = solutionCoverageThreading;
      myNotificationSinksRegistry = notificationSinksRegistry;
      mySnapshotGroupsInfoProvider = snapshotGroupsInfoProvider;
      myWorkspaceFactory = workspaceFactory;
      myConfigurationFactory = configurationFactory;
      myConfiguratorFacade = configuratorFacade;
      myProfilerLauncher = profilerLauncher;
      myDebugModeOptions = debugModeOptions;
      myCoverageSnapshotManager = coverageSnapshotManager;
      myProcessStartInfoPatcher = processStartInfoPatcher;
      myControlKindProvider = controlKindProvider;
      myExtensions = extensions.ToList();
      myDependencyResolver = dependencyResolver;
      // Done at construction, so the control kind settings that StartProcess asks for by run are
      // available for this launch.
      myControlKindProvider.RegisterLaunch(launch, ControlKindProviderMode.Coverage);
      // Reported once per controller, that is once per launch.
      evaluationTrackerFacade.FireEntityUsed();
    }

    public string HostId { get; }

    protected ILogger Logger { get; }

    protected IUnitTestLaunch Launch { get; }

    /// <summary>
    /// The first applicable extension wins, and null means none. Each step asks again, so an
    /// extension's IsApplicable needs to give the same answer for a run every time.
    /// </summary>
    private ICoverageTaskRunnerHostControllerExtension TryGetExtension(IUnitTestRun run) => myExtensions.FirstOrDefault(extension => extension.IsApplicable(run));

    /// <summary>
    /// The solution's coverage workspace is bound first, so that the run's coverage has a snapshot to go to.
    /// </summary>
    public Task PrepareForRun(IUnitTestRun run)
    {
      var extension = TryGetExtension(run);
      if (extension != null)
        return extension.PrepareForRun(run);
      // Only out-of-process runs are covered; other strategies get a faulted task, not a thrown
      // exception.
      if (!(run.RunStrategy is IOutOfProcessUnitTestRunStrategy))
        return Task.FromException(new Exception("Unable to cover the tests: this type of tests is not supported"));
      // The workspace is bound here; when no workspace is bound, AddRunCoverage ends with
      // InvalidOperationException.
      return myWorkspaceController.BindToWorkspaceAsync(myWorkspaceFactory);
    }

    public ClientControllerInfo GetClientControllerInfo(IUnitTestRun run)
    {
      var type = TryGetExtension(run)?.ClientControllerType ?? typeof(ReSharperTaskRunnerClientController);
      // The runner loads the type by assembly path and full name, together with the dependencies
      // the resolver finds for that assembly.
      return new ClientControllerInfo(FileSystemPath.Parse(type.Assembly.Location), type.FullName, myDependencyResolver.GetDependencies(type.Assembly));
    }

    public virtual Task StartProcess(IUnitTestRun run, ProcessStartInfo startInfo)
    {
      // For extension runs nothing is started, and the returned task is already complete.
      if (TryGetExtension(run) != null)
        return Task.CompletedTask;

      // Patched first, so the profiler launches the patched file, arguments and working directory.
      startInfo = myProcessStartInfoPatcher.Patch(startInfo);
      var configuration = myConfigurationFactory.CreateConfiguration(ConfigurationContext.ActivateStandalone);
      myConfiguratorFacade.Configure(configuration);
      configuration.SetStandaloneArgument(startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory, true, null, true, false, false);
      var controlKindSettings = myControlKindProvider.GetSettings(run);
      configuration.SetControlKindSettings(controlKindSettings.ControlKind, controlKindSettings.RemoteEndPoint);
      // Filters are read on each start, so a change to them applies from the next run on.
      configuration.SetFilters(myFiltersProvider.GetCoverageFilters());
      configuration.SetAttributeFilters(myFiltersProvider.GetAttributeFilters());
      // A failure to start comes back as a faulted task, so callers see errors the same way as
      // from PrepareForRun.
      try
      {
        myProfilerLauncher.StartProfiling(configuration, CreateResultsHandler(run), null, null, null);
        return Task.CompletedTask;
      }
      catch (Exception e)
      {
        return Task.FromException(e);
      }
    }

    /// <summary>
    /// A new handler per call, holding this controller and the run; the continuous-testing
    /// controller uses it to attach a preloaded runner to its run.
    /// </summary>
    protected ICoverageResultsHandler CreateResultsHandler(IUnitTestRun run) => new RunResultsHandler(this, run);

    /// <summary>
    /// Adds the snapshot to the cumulative one, in turn with the other updates, then deletes it unless it is kept for
    /// debugging; the session shows the operation and its failure.
    /// </summary>
    private void AddRunCoverage(IUnitTestRun run, FileSystemPath snapshotIndexFile)
    {
      // Read on the calling thread, before the work is queued.
      var groupNamesToElementIds = mySnapshotGroupsInfoProvider.GetRawSnapshotGroupNamesToElementIdsMap(run);
      // The outer task only starts the addition on the cumulative snapshot scheduler, so it runs
      // in turn with the assembly updates. Unwrap gives a task that ends when the addition itself
      // ends.
      var task = Task.Factory.StartNew(() =>
      {
        Task addDataTask = null;
        // TryExecuteWithWorkspace leaves addDataTask null when no workspace is bound; a run
        // without a session passes an empty session id.
        myWorkspaceController.TryExecuteWithWorkspace(workspace => addDataTask = workspace.GetComponent<ICumulativeSnapshotUpdater>()
          .AddDataFromRawSnapshotsAsync(NullProgressId.Instance, new[] {snapshotIndexFile.FullPath}, run.Launch.Session?.Id ?? string.Empty,
            groupNamesToElementIds, isFinishingSession: true));
        return addDataTask ?? Task.FromException(new InvalidOperationException("The solution coverage storage is not available"));
      }, CancellationToken.None, TaskCreationOptions.None, mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler).Unwrap();

      // Runs after success and failure alike, so a snapshot that could not be added is deleted
      // too, unless KeepIntermediateData is set.
      task.ContinueWith(_ =>
      {
        if (!myDebugModeOptions.KeepIntermediateData)
          myCoverageSnapshotManager.TryDelete(new FileSystemStorageDescriptor(snapshotIndexFile));
      }, TaskScheduler.Default);

      var session = run.Launch.Session;
      // Without a session there is no sink, so a failure is neither logged nor shown.
      if (session == null)
        return;
      var notificationsSink = myNotificationSinksRegistry.GetOrCreateNotificationsSink(session);
      notificationsSink.AddOperationNotification("Adding coverage of run " + run.Id, task);
      // Only on fault: logs the base exception and shows its message as an error kept for the
      // session's lifetime.
      task.ContinueWith(t =>
      {
        Logger.Warn(t.Exception.GetBaseException(), "Coverage of run " + run.Id + " not added");
        notificationsSink.AddErrorNotification(t.Exception.GetBaseException().Message, session.Lifetime);
      }, TaskContinuationOptions.OnlyOnFaulted);
    }

    private class RunResultsHandler : ICoverageResultsHandler
    {
      private readonly CoverageTaskRunnerHostController myController;
      private readonly IUnitTestRun myRun;

      public RunResultsHandler(CoverageTaskRunnerHostController controller, IUnitTestRun run)
      {
        myController = controller;
        myRun = run;
      }

      /// <summary>
      /// Each snapshot the profiler reports for the run is added separately.
      /// </summary>
      public void OnSnapshotDone(SnapshotDoneEventArgs args, ProfileeProcessInfo processInfo) =>
        myController.AddRunCoverage(myRun, FileSystemPath.Parse(args.SnapshotIndexFile));

      /// <summary>
      /// The end of profiling is only logged; coverage arrives solely through OnSnapshotDone.
      /// </summary>
      public void OnProfilingFinished(ExitCodeGetter exitCodeGetter) =>
        myController.Logger.Info("Coverage profiling of run {0} finished", myRun.Id);
    }
  }
}
