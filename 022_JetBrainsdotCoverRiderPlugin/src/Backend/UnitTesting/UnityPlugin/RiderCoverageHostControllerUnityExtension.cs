/*
 * Links unit test runs that execute through the Unity Editor to coverage collection. PrepareForRun
 * asks the controller to connect the Unity coverage service to the editor process and, on success,
 * records the run in a shared dictionary keyed by run id. Coverage events from the controller are
 * matched against that dictionary: snapshot files are merged into cumulative coverage with one
 * group per test element, while log, alert and disconnect notices go to the output of each
 * distinct launch. CleanupAfterRun removes a run only after a delay, so late snapshot events can
 * still find it. Every access to the dictionary holds a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Threading;
using JetBrains.Diagnostics;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Shared.Tasks;
using JetBrains.dotCover.UnitTesting.ClientController.New;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Util;
using JetBrains.Util.Collections;
using JetBrains.ReSharper.Host.Features.UnitTesting;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Interface.Storage;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  [SolutionComponent]
  internal class RiderCoverageHostControllerUnityExtension : ICoverageTaskRunnerHostControllerExtension, IRiderUnityCoverageResultsHandler
  {
    private const string UnsupportedUnityPluginMessage = "Incompatible \'Unity Support\' plugin version";
    private const string NotAvailableUnityEditorMessage = "Unity Editor is not available";
    /// <summary>
    /// Used both as the text of the user dialog and as the exception that faults the prepare task
    /// when no connection is made.
    /// </summary>
    private const string RestartUnityEditorMessage = "To run code coverage analysis, restart Unity Editor using the \'Start Unity with Coverage\' action on the Unity toolbar";

    private readonly Lifetime myLifetime;
    private readonly ILogger myLogger;
    private readonly IRiderUnityCoverageController myUnityCoverageController;
    private readonly ISolutionCoverageWorkspaceController mySolutionCoverageWorkspaceController;
    private readonly IWorkspaceFactory myWorkspaceFactory;
    private readonly ISolutionCoverageThreading mySolutionCoverageThreading;
    private readonly ICoverageSnapshotManager myCoverageSnapshotManager;
    private readonly ICoverageHostControllerDebugModeOptions myDebugModeOptions;
    private readonly IThreading myThreading;

    /// <summary>
    /// Holds runs that were prepared successfully and not yet cleaned up; it doubles as its own
    /// lock object, and every event handler reads it to decide which launches and test elements an
    /// event belongs to.
    /// </summary>
    private readonly IDictionary<String /*run.Id*/, IUnitTestRun> myCurrentUnityTestRuns;

    public RiderCoverageHostControllerUnityExtension(Lifetime lifetime, ILogger logger,
      IRiderUnityCoverageController unityCoverageController,
      ISolutionCoverageWorkspaceController solutionCoverageWorkspaceController, IWorkspaceFactory workspaceFactory,
      ISolutionCoverageThreading solutionCoverageThreading, ICoverageSnapshotManager coverageSnapshotManager,
      ICoverageHostControllerDebugModeOptions debugModeOptions, IThreading threading)
    {
      myLifetime = lifetime;
      myLogger = logger;
      myUnityCoverageController = unityCoverageController;
      mySolutionCoverageWorkspaceController = solutionCoverageWorkspaceController;
      myWorkspaceFactory = workspaceFactory;
      mySolutionCoverageThreading = solutionCoverageThreading;
      myCoverageSnapshotManager = coverageSnapshotManager;
      myDebugModeOptions = debugModeOptions;
      myThreading = threading;
      myCurrentUnityTestRuns = new Dictionary<String, IUnitTestRun>();

      // Both subscriptions end with the component's lifetime; registering as results handler
      // routes snapshot, log and alert events from whichever service model is current to the
      // handler methods below.
      myUnityCoverageController.AdviseOnCoverageResults(lifetime, this);
      myUnityCoverageController.UnityCoverageServiceDisconnected.Advise(lifetime,
        _ => OnUnityCoverageServiceDisconnected());
    }

    #region ICoverageTaskRunnerHostControllerExtension

    public bool IsApplicable(IUnitTestRun run)
    {
      // The check compares the runtime type's simple name, so any strategy class with exactly this
      // name qualifies whatever its namespace; runs with any other strategy are not handled here.
      return run.RunStrategy.GetType().Name.Equals("RunViaUnityEditorStrategy");
    }

    public Type ClientControllerType => typeof(UnityTestRunnerClientController);

    public Task PrepareForRun(IUnitTestRun run)
    {
      // Without the external-runner interface there is no way to get the editor's process id, so
      // the run fails with the incompatibility message.
      if (!(run.RunStrategy is IExternalRunnerUnitTestRunStrategy unityRunStrategy))
        return Task.FromException(new Exception(UnsupportedUnityPluginMessage));

      var unityProcessId = unityRunStrategy.TryGetRunnerProcessId();
      if (unityProcessId == null) return Task.FromException(new Exception(NotAvailableUnityEditorMessage));

      // The continuation runs on the shell task scheduler; only a connected result registers the
      // run, which is what makes later snapshots include its elements.
      return myUnityCoverageController.EnsureUnityCoverageServiceIsConnected(unityProcessId.Value)
        .ContinueWithExceptionPropagation(connected =>
          {
            if (connected)
            {
              lock (myCurrentUnityTestRuns)
                myCurrentUnityTestRuns[run.Id] = run;
            }
            else
            {
              ShowRunErrorMessage(run, RestartUnityEditorMessage);
              throw new Exception(RestartUnityEditorMessage);
            }
          },
          myLifetime, myThreading.Tasks.Scheduler);
    }

    public Task CleanupAfterRun(IUnitTestRun run)
    {
      var runId = run.Id;
      lock (myCurrentUnityTestRuns)
      {
        // A run that was never registered, because preparation failed or never ran, has nothing to
        // clean up.
        if (!myCurrentUnityTestRuns.ContainsKey(runId))
          return Task.CompletedTask;
      }

      // delay cleanup to handle snapshot ready events which might come at the very end of tests and hence of the session
      Task.Delay(20.Seconds(), myLifetime).ContinueWith(_ =>
      {
        // Removal is by id, so whatever run is stored under that id when the delay ends is the one
        // dropped.
        lock (myCurrentUnityTestRuns)
          myCurrentUnityTestRuns.Remove(runId);
      }, myLifetime);

      // The delayed removal is not awaited; callers see cleanup as finished at once.
      return Task.CompletedTask;
    }

    #endregion

    // handlers from IRiderUnityCoverageResultsHandler

    public void OnSnapshotDone(FileSystemPath indexFile)
    {
      // Reported before any checks, so even a snapshot that is later discarded shows up in the
      // launch outputs while runs are active.
      WriteToAllLaunchesOutputs($"Profiler SnapshotDone event received: {indexFile}", LoggingLevel.INFO);

      var snapshotGroupNamesToElementIdsMap = GetSnapshotGroupNamesToElementIdsMap();
      // With no registered runs the snapshot cannot be tied to any test, so it is discarded rather
      // than merged.
      if (snapshotGroupNamesToElementIdsMap.Count == 0)
      {
        myLogger.Warn("Coverage snapshot received from Unity but no active test runs found");
        TryDeleteSnapshot(indexFile);
        return;
      }

      // skip all cumulative coverage operations if session was closed
      mySolutionCoverageWorkspaceController.BindToWorkspaceAsync(myWorkspaceFactory)
        .ContinueWith(bindTask =>
        {
          // Reached only when binding completed successfully, on the cumulative snapshot
          // scheduler; a false result means no workspace was available, and the snapshot is then
          // deleted unmerged.
          var isExecuted = mySolutionCoverageWorkspaceController.TryExecuteWithWorkspace(workspace =>
          {
            var updater = workspace.GetComponent<ICumulativeSnapshotUpdater>();
            // A single raw snapshot path is added with the element group map, and
            // isFinishingSession is set to true.
            var addDataTask = updater.AddDataFromRawSnapshotsAsync(NullProgressId.Instance, new[] {indexFile.FullPath},
              string.Empty, snapshotGroupNamesToElementIdsMap, isFinishingSession: true);

            // Only faulted tasks are logged; successful and cancelled ones skip this continuation.
            addDataTask.ContinueWith(t => myLogger.LogAggregatedException(t.Exception, runInParallel: false),
              TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            // Deletion runs after the add task ends in any state, and CancellationToken.None keeps
            // it from being skipped.
            addDataTask.ContinueWith(t => TryDeleteSnapshot(indexFile), CancellationToken.None,
              TaskContinuationOptions.None, myThreading.Tasks.Scheduler);
          });

          if (!isExecuted)
            TryDeleteSnapshot(indexFile);
        }, myLifetime, TaskContinuationOptions.OnlyOnRanToCompletion,
          mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler);
    }

    public void OnLogDone(FileSystemPath logFile)
    {
      WriteToAllLaunchesOutputs($"Profiler LogDone event received: {logFile}", LoggingLevel.INFO);
    }

    public void OnAlert(string message, AlertSeverity severity)
    {
      // Info maps to WARN and every other severity maps to ERROR.
      var level = severity == AlertSeverity.Info ? LoggingLevel.WARN : LoggingLevel.ERROR;
      WriteToAllLaunchesOutputs("Profiler message: " + message, level);
    }

    public void OnUnityCoverageServiceDisconnected()
    {
      WriteToAllLaunchesOutputs("Unity Editor has been closed", LoggingLevel.ERROR);
    }

    private IReadOnlyDictionary<string, UnitTestPersistentElementId[]> GetSnapshotGroupNamesToElementIdsMap()
    {
      var snapshotGroupNamesToElementIdsMap = new Dictionary<string, UnitTestPersistentElementId[]>();

      lock (myCurrentUnityTestRuns)
      {
        foreach (var currentTestRun in myCurrentUnityTestRuns.Values)
        {
          foreach (var elem in currentTestRun.Elements)
          {
            // The group name is the element's id string, so a snapshot is attributed to every
            // element of every active run. Example: runs with elements A,B and B,C give three
            // groups A, B and C, and the duplicate B simply overwrites its entry.
            snapshotGroupNamesToElementIdsMap[elem.Id.Id] = new[] { elem.Id.ToPersistent() };
          }
        }
      }

      return snapshotGroupNamesToElementIdsMap;
    }

    private void WriteToAllLaunchesOutputs(string message, LoggingLevel logLevel)
    {
      lock (myCurrentUnityTestRuns)
      {
        // With no active runs the message is dropped and not logged anywhere else.
        if (myCurrentUnityTestRuns.Count == 0) return;

        var msg = FormatLaunchOutputMessage(message);

        var processedLaunchIds = new HashSet<string>();
        foreach (var run in myCurrentUnityTestRuns.Values)
        {
          // Several runs can share one launch; the set keeps a message from being written to the
          // same output more than once.
          if (processedLaunchIds.Add(run.Launch.Id))  // skip processing of the same launch twice
            run.Launch.Output.LogMessage(logLevel, msg);
        }
      }
    }

    private void TryDeleteSnapshot(FileSystemPath indexFile)
    {
      // When debug mode keeps intermediate data, snapshot files stay on disk.
      if (!myDebugModeOptions.KeepIntermediateData)
        myCoverageSnapshotManager.TryDelete(new FileSystemStorageDescriptor(indexFile));
    }

    private void ShowRunErrorMessage(IUnitTestRun run, String message)
    {
      // notifications for continuous testing are unsupported for now
      if (run.HostController.HostId == "ContinuousTestingHostProviderId")
        return;

      // The dialog is queued until the thread is not guarded and is skipped once the lifetime
      // ends.
      myThreading.ExecuteOrQueueWhenNotGuarded(myLifetime, "UnityTestsCoverage.ShowRunErrorMessage",
        () => MessageBox.ShowInfo(message));
    }

    private static String FormatLaunchOutputMessage(String message)
    {
      return "Unity Editor coverage analysis: " + message;
    }
  }
}
