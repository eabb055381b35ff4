/*
 * Pushes the unit testing coverage and attribute filters into the cumulative snapshot of the bound
 * workspace. For each bound workspace it queues an after-load solution task. If the workspace is
 * still alive when that task runs, the task applies the current filters and applies them again on
 * every FiltersChanged event until the workspace lifetime ends. Each application runs on the
 * cumulative snapshot scheduler and is shown as an operation notification.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Tasks;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
    [SolutionComponent]
    internal class SolutionCoverageSnapshotFiltersSynchronizer
    {
        private readonly Lifetime myLifetime;
        private readonly ILogger myLogger;
        private readonly IUnitTestingFiltersProvider myFiltersProvider;
        private readonly ISolutionCoverageWorkspaceController myWorkspaceController;
        private readonly ISolutionCoverageThreading mySolutionCoverageThreading;
        private readonly ISolutionCoverageNotificationsSink mySolutionCoverageNotificationsSink;
        private readonly IThreading myThreading;

        public SolutionCoverageSnapshotFiltersSynchronizer(
            Lifetime lifetime,
            ILogger logger,
            IUnitTestingFiltersProvider filtersProvider,
            ISolutionCoverageWorkspaceController workspaceController,
            ISolutionCoverageThreading solutionCoverageThreading,
            ISolutionCoverageNotificationsSink solutionCoverageNotificationsSink,
            ISolutionLoadTasksScheduler solutionLoadTasksScheduler,
            IThreading threading)
        {
            myLifetime = lifetime;
            myLogger = logger;
            myFiltersProvider = filtersProvider;
            myWorkspaceController = workspaceController;
            mySolutionCoverageThreading = solutionCoverageThreading;
            mySolutionCoverageNotificationsSink = solutionCoverageNotificationsSink;
            myThreading = threading;

            // The work is queued as an AfterDone solution load task rather than run here, so the
            // workspace may already be gone when it runs; the check below handles that.
            workspaceController.BoundToWorkspace.Advise(lifetime, workspace =>
                solutionLoadTasksScheduler.EnqueueTask(
                    new SolutionLoadTask("SolutionCoverageSnapshotFiltersSynchronizer.SolutionLoadTask.AfterDone", SolutionLoadTaskKinds.AfterDone, () =>
                    {
                        if (!workspace.Lifetime.IsAlive)
                        {
                            return;
                        }

                        // Scoped to the workspace lifetime, so a later workspace gets its own
                        // subscription. The direct call afterwards covers filters that were set
                        // before the subscription existed.
                        filtersProvider.FiltersChanged.Advise(workspace.Lifetime, _ => ApplyFiltersAsync());
                        ApplyFiltersAsync();
                    })));
        }

        private void ApplyFiltersAsync()
        {
            var task = myThreading.Tasks.Factory.StartNew(() =>
            {
                // The filters are read when the task runs on the scheduler, not when the change
                // fired. Several quick changes queue one task each, and each reads whatever
                // filters are current at that point.
                Task applyFiltersTask = null;
                myWorkspaceController.TryExecuteWithWorkspace(
                    workspace =>
                    {
                        var updater = workspace.GetComponent<ICumulativeSnapshotUpdater>();
                        applyFiltersTask = updater
                            .ApplyFiltersAsync(
                                NullProgressId.Instance,
                                myFiltersProvider.GetCoverageFilters(),
                                myFiltersProvider.GetAttributeFilters());
                    });
                // As in the elements synchronizer, a faulted OperationCanceledException task
                // stands in when the workspace action did not run, so the notification and the
                // logging still get a finished task.
                return applyFiltersTask ?? Task.FromException(new OperationCanceledException());
            }, myLifetime, TaskCreationOptions.None, mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler).Unwrap();
            task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            mySolutionCoverageNotificationsSink.AddOperationNotification("Synchronizing coverage filters", task);
        }
    }
}
