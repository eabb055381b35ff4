/*
 * Opens the solution's cumulative coverage snapshot whenever a coverage workspace is bound. At
 * startup, a background task asks the workspace controller to bind, but only if a Snapshot
 * directory already exists under the solution's coverage data location. Each BoundToWorkspace
 * signal runs LoadCumulativeSnapshot, which opens snapshot.utdcvr in that directory or creates it
 * if absent. If opening an existing file fails, it empties the directory and creates a fresh
 * snapshot. Failures are logged, and the load is shown to the user as a "Loading snapshot"
 * operation.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.Diagnostics;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Shared.Tasks;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  public class SolutionCoverageWorkspaceInitializer
  {
    private const string SnapshotSubdirectory = "Snapshot";
    private const string SnapshotName = "snapshot.utdcvr";
    [NotNull] private readonly ISolutionCoverageWorkspaceController mySolutionCoverageWorkspaceController;
    [NotNull] private readonly IWorkspaceFactory myWorkspaceFactory;
    [NotNull] private readonly ISolutionCoverageNotificationsSink mySolutionCoverageNotificationsSink;
    [NotNull] private readonly ISolutionCoverageDataLocationProvider mySolutionCoverageDataLocationProvider;
    [NotNull] private readonly IThreading myThreading;
    [NotNull] private readonly ILogger myLogger;

    public SolutionCoverageWorkspaceInitializer(
      Lifetime lifetime,
      [NotNull] ISolutionCoverageWorkspaceController solutionCoverageWorkspaceController,
      [NotNull] IWorkspaceFactory workspaceFactory,
      [NotNull] ISolutionCoverageNotificationsSink solutionCoverageNotificationsSink,
      [NotNull] ISolutionCoverageDataLocationProvider solutionCoverageDataLocationProvider,
      [NotNull] IThreading threading,
      [NotNull] ILogger logger)
    {
      mySolutionCoverageWorkspaceController = solutionCoverageWorkspaceController;
      myWorkspaceFactory = workspaceFactory;
      mySolutionCoverageNotificationsSink = solutionCoverageNotificationsSink;
      mySolutionCoverageDataLocationProvider = solutionCoverageDataLocationProvider;
      myThreading = threading;
      myLogger = logger;
      // Subscribed before Initialize is started, so the snapshot load runs even when the binding
      // it triggers completes quickly.
      solutionCoverageWorkspaceController.BoundToWorkspace.Advise(lifetime, LoadCumulativeSnapshot);
      myThreading.Tasks.StartNew(lifetime, Scheduling.FreeThreaded, Initialize);
    }

    private void Initialize()
    {
      var directory = mySolutionCoverageDataLocationProvider.GetDirectory() / SnapshotSubdirectory;
      // No Snapshot directory means there is nothing to restore, so no workspace is bound eagerly.
      if (!directory.ExistsDirectory)
        return;

      var task =
        mySolutionCoverageWorkspaceController.BindToWorkspaceAsync(myWorkspaceFactory);
      // Binding errors are only logged here; the returned task is not awaited.
      task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }

    private void LoadCumulativeSnapshot(IWorkspace workspace)
    {
      var workspaceSnapshotManager = workspace.GetComponent<IWorkspaceSnapshotManager>();
      workspaceSnapshotManager.SetSnapshotPersistenceMode(SnapshotPersistenceMode.KeepInMemoryWithRemoteData);
      var snapshotDirectory = mySolutionCoverageDataLocationProvider.GetDirectory() / SnapshotSubdirectory;
      if (!snapshotDirectory.ExistsDirectory)
        snapshotDirectory.CreateDirectory();
      var snapshotIndexFile = snapshotDirectory / SnapshotName;
      // Chooses the mode: with no file, as on a first coverage run, createNew is true; with an
      // existing file it is opened and its data kept.
      var snapshotExists = snapshotIndexFile.ExistsFile;
      // Unwrap turns the continuation's Task<Task> into one task that finishes only when any
      // fallback creation does; with NotOnCanceled, a cancelled open skips the continuation and
      // the combined task ends cancelled.
      var task = workspaceSnapshotManager.OpenOrCreateCumulativeSnapshotAsync(snapshotIndexFile.FullPath,
                                                                              createNew: !snapshotExists,
                                                                              progressId: NullProgressId.Instance)
                                    .ContinueWith<Task>(t =>
                                    {
                                      // A successful open or create yields an already completed
                                      // inner task, so the combined task completes at once.
                                      if (t.Status == TaskStatus.RanToCompletion)
                                        return TaskEx.CompletedTask;

                                      if (!snapshotExists)
                                      {
                                        myLogger.Info(
                                          "Failed to create a new cumulative coverage snapshot: {0}",
                                          snapshotIndexFile.FullPath);
                                        // A failed fresh creation has no fallback: its exception
                                        // is rethrown and the combined task faults.
                                        throw Assertion.NotNull(t.Exception);
                                      }

                                      myLogger.Info("Failed to open an existing cumulative coverage snapshot: {0}",
                                        snapshotIndexFile.FullPath);
                                      myLogger.LogAggregatedException(t.Exception);

                                      // An existing snapshot that cannot be opened is discarded;
                                      // the directory is emptied and a new snapshot is created in
                                      // its place on a background task bound to the workspace
                                      // lifetime.
                                      snapshotDirectory.DeleteChildren();
                                      return myThreading.Tasks.StartNew(workspace.Lifetime,
                                        Scheduling.FreeThreaded, () => { workspaceSnapshotManager
                                          .OpenOrCreateCumulativeSnapshotAsync(snapshotIndexFile.FullPath, createNew: true,
                                            progressId: NullProgressId.Instance).AttachToParentWithExceptionPropagation(); });
                                    }, workspace.Lifetime, TaskContinuationOptions.NotOnCanceled, myThreading.Tasks.Scheduler)
                                    .Unwrap();
      // Any fault of the whole load, including a rethrown creation error, is logged.
      task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
      mySolutionCoverageNotificationsSink.AddOperationNotification("Loading snapshot", task);
    }
  }
}
