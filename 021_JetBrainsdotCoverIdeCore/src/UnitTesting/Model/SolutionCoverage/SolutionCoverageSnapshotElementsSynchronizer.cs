/*
 * Keeps the cumulative coverage snapshot of the bound workspace in step with unit test sessions by
 * deleting data whose session or element is gone. When a session is created, this subscribes to
 * removals from its element collection. When a session is destroyed, its data is dropped. Once
 * sessions have loaded and a workspace is bound, data for every session missing from the
 * repository is purged. Every updater call starts on the scheduler from
 * ISolutionCoverageThreading, and failures are logged through the aggregated-exception
 * continuations.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Session;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
    [SolutionComponent]
    internal class SolutionCoverageSnapshotElementsSynchronizer
    {
        private readonly ILogger myLogger;
        private readonly IUnitTestSessionRepository myUnitTestSessionRepository;
        private readonly ISolutionCoverageWorkspaceController myWorkspaceController;
        private readonly ISolutionCoverageNotificationsSink mySolutionCoverageNotificationsSink;
        private readonly ISolutionCoverageThreading mySolutionCoverageThreading;
        private readonly IThreading myThreading;

        public SolutionCoverageSnapshotElementsSynchronizer(
            Lifetime lifetime,
            ILogger logger,
            IUnitTestSessionRepository unitTestSessionRepository,
            ISolutionCoverageWorkspaceController workspaceController,
            ISolutionCoverageNotificationsSink solutionCoverageNotificationsSink,
            ISolutionCoverageThreading solutionCoverageThreading,
            IThreading threading)
        {
            myLogger = logger;
            myUnitTestSessionRepository = unitTestSessionRepository;
            myWorkspaceController = workspaceController;
            mySolutionCoverageNotificationsSink = solutionCoverageNotificationsSink;
            mySolutionCoverageThreading = solutionCoverageThreading;
            myThreading = threading;

            unitTestSessionRepository.SessionCreated.Advise(lifetime, OnSessionCreated);
            unitTestSessionRepository.SessionDestroyed.Advise(lifetime, OnSessionDestroyed);

            // Latches to true on the first SessionsLoaded event and is never reset, so a workspace
            // bound later can still see that sessions are ready.
            var sessionsLoaded = new Property<bool>(lifetime, "SolutionCoverageSnapshotElementsSynchronizer.SessionsLoaded");
            unitTestSessionRepository.SessionsLoaded.Advise(lifetime, _ => sessionsLoaded.Value = true);
            
            // The WhenTrue subscription lives as long as each bound workspace, so the purge waits
            // until both a workspace is bound and sessions are loaded, in either order.
            workspaceController.BoundToWorkspace.Advise(lifetime, workspace => sessionsLoaded.WhenTrue(workspace.Lifetime, lt => OnSessionsLoaded()));
        }

        private void OnSessionsLoaded()
        {
            var task = myThreading.Tasks.Factory.StartNew(() =>
            {
                // Session ids are read when the task runs on the scheduler, not when the event
                // fired, so only data for sessions that exist at that moment is kept.
                var validSessionIds = myUnitTestSessionRepository
                    .Query()
                    .Select(s => s.Id)
                    .ToArray();
                Task removeDataTask = null;
                myWorkspaceController.TryExecuteWithWorkspace(
                    workspace =>
                    {
                        var updater = workspace.GetComponent<ICumulativeSnapshotUpdater>();
                        removeDataTask = updater.RemoveInvalidSessionsDataAsync(NullProgressId.Instance, validSessionIds);
                    });
                // removeDataTask is still null when the workspace action did not run. A task
                // faulted with OperationCanceledException stands in for it, so the notification
                // still gets a finished task and the faulted continuation logs it.
                return removeDataTask ?? Task.FromException(new OperationCanceledException());
            }, CancellationToken.None, TaskCreationOptions.None, mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler).Unwrap();
            task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            mySolutionCoverageNotificationsSink.AddOperationNotification("Synchronizing unit test sessions data", task);
        }

        private void OnSessionCreated(IUnitTestSession session)
        {
            // Subscribes now and unsubscribes when the session's lifetime ends, so a destroyed
            // session's collection stops calling into this object.
            session.Lifetime.Bracket(
                () => ((INotifyCollectionChanged)session.Elements).CollectionChanged += OnSessionElementsCollectionChanged,
                () => ((INotifyCollectionChanged)session.Elements).CollectionChanged -= OnSessionElementsCollectionChanged);
            return;

            void OnSessionElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                myLogger.Catch(() =>
                {
                    // Only removals matter. Add events carry no OldItems, and neither does a
                    // Reset, so clearing the collection that way deletes no data here.
                    if (args.OldItems == null || args.OldItems.Count == 0)
                    {
                        return;
                    }

                    // Every removed item is expected to be an IUnitTestElement; Cast throws
                    // otherwise, inside the Catch wrapper.
                    var removedElementIds = (
                            from element in args.OldItems.Cast<IUnitTestElement>()
                            select element.Id.ToPersistent())
                        .ToArray();
                    if (removedElementIds.Length == 0)
                    {
                        return;
                    }

                    OnSessionElementsRemoved(session.Id, removedElementIds);
                });
            }
        }

        /// <summary>
        /// The outer task finishes as soon as the removal has been started, so its continuation
        /// logs only failures in starting it. The removal's own faults are logged by the inner
        /// continuation, and no notification is shown.
        /// </summary>
        private void OnSessionElementsRemoved(string sessionId, UnitTestPersistentElementId[] removedElementIds)
        {
            var task = myThreading.Tasks.Factory.StartNew(() =>
            {
                myWorkspaceController.TryExecuteWithWorkspace(workspace =>
                {
                    var updater = workspace.GetComponent<ICumulativeSnapshotUpdater>();
                    var removeDataTask = updater.RemoveElementsDataAsync(NullProgressId.Instance, sessionId, removedElementIds);
                    removeDataTask.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                });
            }, CancellationToken.None, TaskCreationOptions.None, mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler);

            task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Uses the same two-level logging as element removal but drops all data stored under the
        /// session id.
        /// </summary>
        private void OnSessionDestroyed(IUnitTestSession session)
        {
            var task = myThreading.Tasks.Factory.StartNew(() =>
            {
                myWorkspaceController.TryExecuteWithWorkspace(workspace =>
                {
                    var updater = workspace.GetComponent<ICumulativeSnapshotUpdater>();
                    var removeDataTask = updater.RemoveSessionDataAsync(NullProgressId.Instance, session.Id);
                    removeDataTask.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                });
            }, CancellationToken.None, TaskCreationOptions.None, mySolutionCoverageThreading.CumulativeSnapshotTasksScheduler);

            task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
