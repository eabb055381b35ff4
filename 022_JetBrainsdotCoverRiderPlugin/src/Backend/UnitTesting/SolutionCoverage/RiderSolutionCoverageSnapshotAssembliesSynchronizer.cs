/*
 * Extends the base snapshot-assemblies synchronizer for projects whose build output can live at an
 * alternate path supplied by IRiderAlternateProjectOutputProvider. When output files are
 * requested, projects with a resolvable alternate path contribute that path and also add it to a
 * watched set, while the rest fall back to the base lookup. Every path in the set gets a
 * file-system subscription scoped to its own lifetime. When such a file changes, its assembly data
 * is fed into the cumulative snapshot on the coverage scheduler and reported as an operation
 * notification. When the provider's paths change, the watched set is emptied and all solution
 * projects are processed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.changes;
using JetBrains.Application.FileSystemTracker;
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Lifetimes;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Features.SolutionBuilders;
using JetBrains.ProjectModel.Tasks;
using JetBrains.ReSharper.Host.Features.ProjectModel;
using JetBrains.ReSharper.Host.Features.UnitTesting;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.SolutionCoverage
{
  [SolutionComponent]
  internal class RiderSolutionCoverageSnapshotAssembliesSynchronizer : SolutionCoverageSnapshotAssembliesSynchronizer
  {
    private readonly ILogger myLogger;
    private readonly ISolution mySolution;
    private readonly IUnitTestingFiltersProvider myFiltersProvider;
    private readonly ISolutionCoverageWorkspaceController myWorkspaceController;
    private readonly ISolutionCoverageNotificationsSink mySolutionCoverageNotificationsSink;
    private readonly ISolutionCoverageThreading mySolutionCoverageThreading;
    private readonly IRiderAlternateProjectOutputProvider myAlternateProjectOutputProvider;
    private readonly IShellLocks myShellLocks;
    /// <summary>
    /// Output paths currently under file watch, backed by a HashSet so a path appears at most once;
    /// every access in this class takes lock on this object.
    /// </summary>
    private readonly ICollectionEvents<FileSystemPath> myOutputFilesToWatch;

    public RiderSolutionCoverageSnapshotAssembliesSynchronizer(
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
      IRiderAlternateProjectOutputProvider alternateProjectOutputProvider,
      IFileSystemTracker fileSystemTracker,
      IShellLocks shellLocks) 
      : base(lifetime, logger, solution, solutionBuilder, filtersProvider, changeManager, unitTestSessionRepository, workspaceController, solutionCoverageNotificationsSink, solutionCoverageThreading, solutionLoadTasksScheduler, shellLocks)
    {
      myLogger = logger;
      mySolution = solution;
      myFiltersProvider = filtersProvider;
      myWorkspaceController = workspaceController;
      mySolutionCoverageNotificationsSink = solutionCoverageNotificationsSink;
      mySolutionCoverageThreading = solutionCoverageThreading;
      myAlternateProjectOutputProvider = alternateProjectOutputProvider;
      myShellLocks = shellLocks;

      myOutputFilesToWatch = new CollectionEvents<FileSystemPath>(lifetime, "RiderSolutionCoverageSnapshotAssembliesSynchronizer.OutputFilesToWatch", new HashSet<FileSystemPath>());
      // View gives each path its own lifetime, which is what the file subscription is scoped to;
      // removing a path, including through Clear, ends that lifetime.
      myOutputFilesToWatch.View(lifetime, (watchLifetime, filePath) =>
      {
        fileSystemTracker.AdviseFileChanges(watchLifetime, filePath, change =>
        {
          // The path's lifetime is passed on, so the update started for a change is scheduled with
          // that lifetime as its cancellation scope.
          OnWatchedOutputFileChanged(watchLifetime, change);
        });
      });

      myAlternateProjectOutputProvider.PathsChanged.Advise(lifetime, _ =>
      {
        // Clearing the set drops the watches on paths that may be stale;
        // ProcessAllSolutionProjects then runs over the whole solution again.
        lock (myOutputFilesToWatch)
        {
          myOutputFilesToWatch.Clear();
        }
        ProcessAllSolutionProjects();
      });
    }

    /// <summary>
    /// The read lock covers only the project scan; solutions where no project can have alternate
    /// output keep the base workspace setup untouched.
    /// </summary>
    protected override void PrepareWorkspaceWhenSolutionIsLoaded([NotNull] IWorkspace workspace)
    {
      using (myShellLocks.UsingReadLock())
      {
        if (!mySolution.GetAllProjects().Any(p => myAlternateProjectOutputProvider.ProjectCanHaveAlternateOutput(p)))
          return;
      }

      var snapshotUpdater = workspace.GetComponent<ICumulativeSnapshotUpdater>();

      // We have to treat "net472" and "net48" in Unity Editor as equal.
      snapshotUpdater.SetIgnoreTargetFrameworksWhenMatchingModules(true);
    }
    
    /// <summary>
    /// Example: for projects A, whose alternate path resolves to P, and B, whose path does not
    /// resolve, P is added to the watch set and the result, and B alone is passed to the base
    /// lookup. The result is a HashSet, so paths returned twice appear once.
    /// </summary>
    protected override IReadOnlyCollection<FileSystemPath> GetProjectsOutputFiles(
      IEnumerable<IProject> projects)
    {
      var resultFiles = new HashSet<FileSystemPath>();

      using (myShellLocks.UsingReadLock())
      {
        var leftProjects = new List<IProject>();

        foreach (var project in projects)
        {
          // A project without a resolvable alternate path is left for the base implementation.
          if (!myAlternateProjectOutputProvider.TryGetProjectOutputFilePath(project, out var outputFilePath))
          {
            leftProjects.Add(project);
            continue;
          }

          lock (myOutputFilesToWatch)
          {
            // An already-watched path is not added again, so its existing watch is not affected.
            if (!myOutputFilesToWatch.Contains(outputFilePath))
            {
              myOutputFilesToWatch.Add(outputFilePath);
            }
          }
          resultFiles.Add(outputFilePath);
        }

        if (leftProjects.Count > 0)
        {
          // The base lookup runs while the read lock is still held, and only when at least one
          // project fell through.
          resultFiles.AddRange(base.GetProjectsOutputFiles(leftProjects));
        }
      }

      return resultFiles;
    }
    
    private void OnWatchedOutputFileChanged(Lifetime watchLifetime, FileSystemChangeDelta change)
    {
      // Only in-place content changes trigger a resync; any other change type is ignored.
      if (change.ChangeType != FileSystemChangeType.CHANGED)
        return;

      var task = myShellLocks.Tasks.Factory.StartNew(() =>
      {
        Task addDataTask = null;
        myWorkspaceController.TryExecuteWithWorkspace(workspace =>
        {
          var snapshotUpdater = workspace.GetComponent<ICumulativeSnapshotUpdater>();

          addDataTask = snapshotUpdater.AddDataFromAssembliesAsync(
            NullProgressId.Instance,
            new[]{change.OldPath.FullPath},
            myFiltersProvider.GetCoverageFilters(),
            myFiltersProvider.GetAttributeFilters());
        });
        
        return addDataTask ?? Task.FromException(new OperationCanceledException());
      }, watchLifetime, TaskCreationOptions.None, mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler).Unwrap();
      
      // Only faulted runs are logged, and this includes the no-workspace case, because
      // Task.FromException produces a faulted task, not a canceled one.
      task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

      // The task is published as an operation notification, the type that
      // RiderSolutionCoverageNotificationsConsumer shows as a background task.
      mySolutionCoverageNotificationsSink.AddOperationNotification("Synchronizing assemblies data", task);
    }
  }
}
