/*
 * Tracks which tests in each unit test session lack up-to-date coverage data in the current
 * coverage snapshot, and exposes the sessions that contain such tests. Whenever a snapshot
 * container appears or its coverage data changes, a new tracking pass starts. The pass clears the
 * problem map, rescans every known session's elements on a single-thread executor, and follows
 * later element changes. Map changes are batched through a 300 ms grouping event, whose output
 * rebuilds the observable set of problem sessions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Session;
using JetBrains.Threading;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using JetBrains.Util.Threading;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageMissingCoverageInfoTracker : ISolutionCoverageMissingCoverageInfoTracker
  {
    /// <summary>
    /// Guards myProblemTestsBySession and the rebuild of myProblemSessions; both scheduler tasks
    /// and public queries take it.
    /// </summary>
    private readonly object myAccess = new object();
    private readonly ISolutionCoverageAnalyzableElementsProvider myAnalyzableElementsProvider;
    private readonly IShellLocks myShellLocks;
    private readonly ILogger myLogger;
    private readonly ICollectionEvents<IUnitTestSession> myAllSessions;
    private readonly GroupingEvent myCoverageInfoChangedGroupingEvent;

    /// <summary>
    /// Maps each session to the elements whose coverage data is not up to date; cleared at the
    /// start of each tracking pass.
    /// </summary>
    private readonly OneToSetMap<IUnitTestSession, IUnitTestElement>
      myProblemTestsBySession = new OneToSetMap<IUnitTestSession, IUnitTestElement>();

    /// <summary>
    /// Rebuilt from the map's keys only when the grouping event fires, so it can lag the map by up
    /// to the grouping delay.
    /// </summary>
    private readonly ICollectionEvents<IUnitTestSession> myProblemSessions;
    /// <summary>
    /// Runs every scan and change-handling task one at a time, so map updates never interleave;
    /// WhenIdle relies on this ordering.
    /// </summary>
    private readonly SingleThreadExecutor myScheduler;

    public SolutionCoverageMissingCoverageInfoTracker(
      Lifetime lifetime,
      ISolutionCoverageWorkspaceController workspaceController,
      IUnitTestSessionRepository unitTestSessionRepository,
      ISolutionCoverageAnalyzableElementsProvider analyzableElementsProvider,
      IShellLocks shellLocks,
      ILogger logger)
    {
      myAnalyzableElementsProvider = analyzableElementsProvider;
      myShellLocks = shellLocks;
      myLogger = logger;

      CoverageInfoExists = new Property<bool>(lifetime, "SolutionCoverageMissingCoverageInfoTracker.CoverageInfoExists");
      myScheduler =
        new SingleThreadExecutor(lifetime, shellLocks.Tasks, "SolutionCoverageMissingCoverageInfoTracker.Scheduler");
      // Each session is added with its own lifetime, which ties its membership here to that
      // session.
      myAllSessions = new CollectionEvents<IUnitTestSession>(lifetime, "SolutionCoverageMissingCoverageInfoTracker.AllSessions",
        new JetHashSet<IUnitTestSession>(), false);
      unitTestSessionRepository.SessionCreated.Advise(lifetime,
        session => { myAllSessions.Add(session.Lifetime, session); });

      myCoverageInfoChangedGroupingEvent = myShellLocks.CreateGroupingEvent(
        lifetime, "SolutionCoverageMissingCoverageInfoTracker.CoverageInfoChangedGrouping",
        TimeSpan.FromMilliseconds(300));

      myProblemSessions = new CollectionEvents<IUnitTestSession>(lifetime, "SolutionCoverageMissingCoverageInfoTracker.ProblemSessions",
        new JetHashSet<IUnitTestSession>(), false);
      myCoverageInfoChangedGroupingEvent.Outgoing.Advise(lifetime, () =>
      {
        lock (myAccess)
        {
          // Removing stale sessions first and then adding every current key leaves the set
          // matching the map's key set.
          foreach (var session in myProblemSessions.ToList())
          {
            if (!myProblemTestsBySession.ContainsKey(session))
              myProblemSessions.Remove(session);
          }

          foreach (var session in myProblemTestsBySession.Keys)
          {
            myProblemSessions.Add(session);
          }
        }
      });

      // Each Next terminates the previous pass's lifetime, so at most one tracking pass is live
      // and older handlers stop.
      var coverageInfoLifetimes = new SequentialLifetimes(lifetime);
      workspaceController.BoundToWorkspace.Advise(lifetime, workspace =>
      {
        workspace.SnapshotContainer.ForEachValue(workspace.Lifetime, (containerLifetime, container) =>
        {
          // No snapshot means no coverage info, so the live pass is ended and
          // TestCoverageInfoIsMissing reports every test as missing.
          if (container == null)
          {
            coverageInfoLifetimes.TerminateCurrent();
            CoverageInfoExists.Value = false;
            return;
          }

          CoverageInfoExists.Value = true;
          var testCoverageDataStatusChecker = container.GetComponent<ITestCoverageDataStatusChecker>();
          var signalReceiver = container.GetComponent<IWorkspaceSignalReceiver>();
          // One pass starts for the new container; then a fresh pass starts on each
          // coverage-data-changed signal while the container lives.
          coverageInfoLifetimes.Next(lt => TrackTestsCoverageInfoStatus(lt, testCoverageDataStatusChecker));
          testCoverageDataStatusChecker.GetCoverageDataChangedSignalId().Advise(containerLifetime, signalReceiver,
            () => coverageInfoLifetimes.Next(lt => TrackTestsCoverageInfoStatus(lt, testCoverageDataStatusChecker)));
        });
      });
    }

    private void TrackTestsCoverageInfoStatus(Lifetime coverageInfoLifetime,
      ITestCoverageDataStatusChecker testCoverageDataStatusChecker)
    {
      // The queued work runs through ExecuteIfNotTerminated on this wrapper, so work for a
      // superseded pass is skipped.
      var synchronizedCoverageInfoLifetime =
        new SynchronizedLifetime(coverageInfoLifetime, SynchronizedLifetime.TerminationThreadAffinity.MainShellThread);
      lock (myAccess)
      {
        // Clearing fires no notification itself; listeners learn of the change once the scan below
        // fires the grouping event.
        myProblemTestsBySession.Clear();
      }

      myAllSessions.ForEachItemFreeThreaded(coverageInfoLifetime,
        (sessionLifetime, session) =>
        {
          using (UT.ReadLock())
          {
            // The scan iterates this snapshot taken under the read lock. Changes made after it
            // reach OnUnitTestSessionChanged, which stays subscribed until sessionLifetime ends.
            var currentElements = session.Elements.ToList();
            sessionLifetime.Bracket(() => { session.Elements.CollectionChanged += OnUnitTestSessionChanged; }, () =>
            {
              session.Elements.CollectionChanged -= OnUnitTestSessionChanged;
            });
            var t = myShellLocks.Tasks.Factory.StartNew(() =>
                {
                  synchronizedCoverageInfoLifetime.ExecuteIfNotTerminated(() =>
                  {
                    foreach (var element in currentElements)
                    {
                      // Both lifetimes are checked per element, so a superseded pass or an ended
                      // session stops the scan partway.
                      if (!coverageInfoLifetime.IsAlive || !sessionLifetime.IsAlive)
                        return;
                      CheckAndAddProblemTestIfNeeded(session, element, testCoverageDataStatusChecker);
                    }

                    // Fires one grouped notification per scan rather than one per element.
                    myCoverageInfoChangedGroupingEvent.FireIncomingDontProlongate();
                  });
                },
                CancellationToken.None, TaskCreationOptions.None, myScheduler);
            t.ContinueWith(tt => myLogger.LogAggregatedException(tt.Exception!), TaskContinuationOptions.OnlyOnFaulted);
          }

          void OnUnitTestSessionChanged(object sender, NotifyCollectionChangedEventArgs args)
          {
            var t = myShellLocks.Tasks.Factory.StartNew(() =>
            {
              synchronizedCoverageInfoLifetime.ExecuteIfNotTerminated(() =>
              {
                // When an element is removed, its parent is checked again. For example, under the
                // default strategy a test whose only child is removed becomes a leaf, turns
                // analyzable and is added if its data is stale.
                if (args.OldItems != null)
                  foreach (IUnitTestElement oldElement in args.OldItems)
                  {
                    RemoveProblemTest(session, oldElement);
                    if (oldElement.Parent != null)
                      CheckAndAddProblemTestIfNeeded(session, oldElement.Parent, testCoverageDataStatusChecker);
                  }

                if (args.NewItems != null)
                  foreach (IUnitTestElement newElement in args.NewItems)
                  {
                    CheckAndAddProblemTestIfNeeded(session, newElement, testCoverageDataStatusChecker);
                    // The reverse case: a parent that gains a child can stop being analyzable, so
                    // it is dropped from the map.
                    if (newElement.Parent != null &&
                        !myAnalyzableElementsProvider.IsAnalyzableElement(newElement.Parent))
                      RemoveProblemTest(session, newElement.Parent);
                  }

                myCoverageInfoChangedGroupingEvent.FireIncomingDontProlongate();
              });
            }, CancellationToken.None, TaskCreationOptions.None, myScheduler);

            t.ContinueWith(tt => myLogger.LogAggregatedException(tt.Exception!), TaskContinuationOptions.OnlyOnFaulted);
          }
        });
    }

    private void CheckAndAddProblemTestIfNeeded(IUnitTestSession session, IUnitTestElement element,
      ITestCoverageDataStatusChecker testCoverageDataStatusChecker)
    {
      // Only adds entries and never removes them; removal happens only through RemoveProblemTest
      // or the Clear at the start of a pass.
      if (!element.Id.Project.IsValid() || !myAnalyzableElementsProvider.IsAnalyzableElement(element))
        return;

      // Coverage status is keyed by the session id together with the element's persistent id.
      var unitTestSessionTestId = new UnitTestSessionTestId(session.Id, element.Id.ToPersistent());
      if (testCoverageDataStatusChecker.CoverageDataIsUpToDate(unitTestSessionTestId)) return;

      lock (myAccess)
      {
        myProblemTestsBySession.Add(session, element);
      }
    }

    private void RemoveProblemTest(IUnitTestSession session, IUnitTestElement element)
    {
      lock (myAccess)
      {
        myProblemTestsBySession.Remove(session, element);
      }
    }

    public IProperty<bool> CoverageInfoExists { get; }

    public IReadonlyCollectionEvents<IUnitTestSession> SessionsWithMissingCoverageInfo
    {
      get
      {
        // The set is read only on the dispatcher thread, and this asserts it.
        myShellLocks.Dispatcher.AssertAccess();
        return myProblemSessions;
      }
    }

    public bool TestCoverageInfoIsMissing(IUnitTestSession session, IUnitTestElement element)
    {
      // Without a snapshot, every test counts as missing.
      if (!CoverageInfoExists.Value)
        return true;
      lock (myAccess)
      {
        return myProblemTestsBySession.ContainsPair(session, element);
      }
    }

    public ISimpleSignal CoverageInfoChanged => myCoverageInfoChangedGroupingEvent.Outgoing;

    /// <summary>
    /// The empty task runs on myScheduler after every task queued before it. After that, the
    /// returned task completes once the grouping event's waiting property is false, that is, after
    /// any pending batched notification has gone out. The method must be called on the dispatcher
    /// thread.
    /// </summary>
    public Task WhenIdle()
    {
      myShellLocks.Dispatcher.AssertAccess();
      var whenIdleTcs = new TaskCompletionSource<Missing>();
      var isWaitingProperty = myCoverageInfoChangedGroupingEvent.CreateIsWaitingProperty();
      var notingTask =
        myShellLocks.Tasks.Factory.StartNew(EmptyAction.Instance, CancellationToken.None, TaskCreationOptions.None,
          myScheduler);
      notingTask.ContinueWith(_ => isWaitingProperty.WhenFalseOnce(Lifetime.Eternal, () => whenIdleTcs.SetResult(Missing.Value)));
      return whenIdleTcs.Task;
    }
  }
}
