/*
 * Adds the solution's built assemblies to the cumulative coverage snapshot. On each workspace
 * binding it queues a solution-load task. Once loading is done, and if the workspace is still
 * alive, that task calls the preparation hook and adds every project's output. It also watches
 * build requests for that workspace's lifetime and adds the outputs again after every build that
 * ends without errors, cancellation or skipping. AddAssembliesData collects the existing output
 * files under a read lock and queues the addition on the cumulative snapshot scheduler, where the
 * run coverage additions also go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.changes;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Features.SolutionBuilders;
using JetBrains.ProjectModel.Tasks;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  /// <summary>
  /// Keeps the statements of the solution's assemblies in the cumulative snapshot current: those of every project once
  /// the solution has loaded after a workspace is bound, and again after each successful build. The updates are queued
  /// on the cumulative snapshot scheduler with the other ones.
  /// </summary>
  [SolutionComponent]
  public class SolutionCoverageSnapshotAssembliesSynchronizer
  {
    private readonly ILogger myLogger;
    private readonly ISolution mySolution;
    private readonly IUnitTestingFiltersProvider myFiltersProvider;
    private readonly ISolutionCoverageWorkspaceController myWorkspaceController;
    private readonly ISolutionCoverageNotificationsSink myNotificationsSink;
    private readonly ISolutionCoverageThreading mySolutionCoverageThreading;
    /// <summary>
    /// Used only for the read lock taken while the project model is read.
    /// </summary>
    private readonly IShellLocks myShellLocks;

    public SolutionCoverageSnapshotAssembliesSynchronizer(
      Lifetime lifetime,
      ILogger logger,
      ISolution solution,
      ISolutionBuilder solutionBuilder,
      IUnitTestingFiltersProvider filtersProvider,
      ChangeManager changeManager,
      IUnitTestSessionRepository unitTestSessionRepository,
      ISolutionCoverageWorkspaceController workspaceController,
      ISolutionCoverageNotificationsSink solutionCoverageNotificationsSink,
      ISolutionCoverageThreading solutionCoverageThreading,
      ISolutionLoadTasksScheduler solutionLoadTasksScheduler,
      IShellLocks shellLocks)
    {
      myLogger = logger;
      mySolution = solution;
      myFiltersProvider = filtersProvider;
      myWorkspaceController = workspaceController;
      myNotificationsSink = solutionCoverageNotificationsSink;
      mySolutionCoverageThreading = solutionCoverageThreading;
      myShellLocks = shellLocks;

      workspaceController.BoundToWorkspace.Advise(lifetime, workspace =>
      {
        solutionLoadTasksScheduler.EnqueueTask(new SolutionLoadTask("SolutionCoverageSnapshotAssembliesSynchronizer.SolutionLoadTask.AfterDone",
          SolutionLoadTaskKinds.AfterDone, () =>
          {
            // The workspace can be unbound before loading finishes; then nothing is added.
            if (!workspace.Lifetime.IsAlive)
              return;
            PrepareWorkspaceWhenSolutionIsLoaded(workspace);
            AddAssembliesData(workspace.Lifetime);
          }));
        // Both the build subscription and its continuation end with the workspace's lifetime, so a
        // rebound workspace starts its own.
        solutionBuilder.RunningRequest.WhenNotNull(workspace.Lifetime, (buildLifetime, request) =>
          request.ContinueWith(workspace.Lifetime, finished =>
          {
            // Failed, cancelled and skipped builds leave the snapshot as it was.
            if (!finished.HasErrors.Value && !finished.HasCancelled.Value && !finished.Skipped.Value)
              AddAssembliesData(workspace.Lifetime);
          }));
      });
    }

    /// <summary>
    /// Sets the workspace up for the solution before its assemblies are added.
    /// </summary>
    protected virtual void PrepareWorkspaceWhenSolutionIsLoaded(IWorkspace workspace)
    {
    }

    /// <summary>
    /// The assembly files the projects build, those that exist.
    /// </summary>
    protected virtual IReadOnlyCollection<FileSystemPath> GetProjectsOutputFiles(IEnumerable<IProject> projects) =>
      projects.Select(project => project.GetOutputFilePath()).Where(file => file != null && file.ExistsFile).Distinct().ToList();

    /// <summary>
    /// Adds the assemblies of every project to the snapshot of the bound workspace, if one is bound.
    /// </summary>
    protected void ProcessAllSolutionProjects() =>
      myWorkspaceController.TryExecuteWithWorkspace(workspace => AddAssembliesData(workspace.Lifetime));

    private void AddAssembliesData(Lifetime lifetime)
    {
      IReadOnlyCollection<FileSystemPath> files;
      // GetProjectsOutputFiles reads the project model under the shell read lock and keeps only
      // existing files, each once.
      using (myShellLocks.UsingReadLock())
        files = GetProjectsOutputFiles(mySolution.GetAllProjects());
      // No built output means no task and no notification.
      if (files.Count == 0)
        return;

      // Queued on the shared scheduler with the lifetime as cancellation, so it waits behind run
      // coverage updates; Unwrap yields the task of the addition itself.
      var task = Task.Factory.StartNew(() =>
      {
        Task addDataTask = null;
        // Filters are read when the task runs, not when it was queued.
        myWorkspaceController.TryExecuteWithWorkspace(workspace => addDataTask = workspace.GetComponent<ICumulativeSnapshotUpdater>()
          .AddDataFromAssembliesAsync(NullProgressId.Instance, files.Select(file => file.FullPath).ToArray(),
            myFiltersProvider.GetCoverageFilters(), myFiltersProvider.GetAttributeFilters()));
        // With no bound workspace the task ends with OperationCanceledException rather than an
        // error of its own.
        return addDataTask ?? Task.FromException(new OperationCanceledException());
      }, lifetime, TaskCreationOptions.None, mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler).Unwrap();
      // Only faults are logged; the sink below also shows the operation.
      task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
      myNotificationsSink.AddOperationNotification("Synchronizing assemblies data", task);
    }
  }
}
