/*
 * Tracks which processes descend from the ones a caller asks about and reports each new descendant
 * through a callback. ETW start and stop events update a shared ProcessTree, and each registered
 * Subscriber is then told about the start. A request for a process the tree does not know yet
 * creates a stub in the tree and records a timestamped mark. A self-rescheduling check stops any
 * stub that no start event confirms within about ten seconds. All shared state (the tree, the
 * subscriber set and the marks) is only touched while holding myLockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Annotations;
using JetBrains.Common.Util.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation {
  /// <summary>
  /// Notifies about child process starts for a given parent process.
  /// </summary>
  public class ChildProcessesMonitor : IChildProcessesMonitor {
    /// <summary>
    /// One monitoring request. Its set holds the root plus every descendant it has seen, for as
    /// long as each is alive. A start event counts only if its parent is in the set, so
    /// grandchildren are followed through their parents.
    /// </summary>
    private sealed class Subscriber {
      [NotNull]
      private readonly Action<MonitoringProcessInfo> myOnChildProcess;

      [NotNull]
      private readonly Action myOnSubscriptionFinished;

      [NotNull]
      private readonly HashSet<int> myProcessesToMonitor = new HashSet<int>();

      public Subscriber([NotNull] MonitoringProcessInfo process,
                        [NotNull] Action<MonitoringProcessInfo> onChildProcess,
                        [NotNull] Action onSubscriptionFinished,
                        [NotNull] List<MonitoringProcessInfo> existingProcesses) {
        ourLogger.Trace("Create subscriber {0} for process {1}", GetHashCode(), process.ProcessId);
        myOnChildProcess = onChildProcess;
        myOnSubscriptionFinished = onSubscriptionFinished;
        // The root is tracked first. Children the tree already knew before subscribing are then
        // reported at once and monitored like later ones.
        OnProcess(process);

        // Possible to have children, that were created before subscibtion
        foreach (var existingProcess in existingProcesses) {
          AddChildProcess(existingProcess);
        }
      }

      private void OnProcess([NotNull] MonitoringProcessInfo process) {
        // TryBracket adds the id only while the lifetime is still alive, and registers
        // RemoveProcess for its termination. An already ended lifetime adds nothing and registers
        // nothing.
        process.Lifetime.TryBracket(() => {
          ourLogger.Trace("Process is alive, add to monitoring");
          myProcessesToMonitor.Add(process.ProcessId);
        }, () => {
          RemoveProcess(process);
        });
      }

      public void OnProcessStart([NotNull] MonitoringProcessInfo process, int parentProcessId) {
        ourLogger.Trace(
          "subscriber {0}: Child process started {1} parent {2}", GetHashCode(), process.ProcessId, parentProcessId); 

        // Example: monitoring 100, a start of 200 with parent 100 is reported and 200 joins the
        // set. A later start of 300 with parent 200 is reported too. A start of 400 with parent
        // 999 is ignored.
        if (!myProcessesToMonitor.Contains(parentProcessId)) {
          ourLogger.Trace("no parent process monitoring");
          return;
        }
        AddChildProcess(process);
      }

      private void AddChildProcess([NotNull] MonitoringProcessInfo process) {
        ourLogger.Verbose("subscriber {0}: child process {1}", GetHashCode(), process.ProcessId);
        // The callback runs before the process is tracked, and it runs while the monitor's lock is
        // held, because every path into the subscriber comes from code under myLockObject.
        myOnChildProcess(process);
        OnProcess(process);
      }

      private void RemoveProcess([NotNull] MonitoringProcessInfo process) {
        ourLogger.Trace(
          "subscriber {0}: process {1} has exited, remove from monitoring", GetHashCode(), process.ProcessId);

        myProcessesToMonitor.Remove(process.ProcessId);

        // An empty set means the root and all tracked descendants have ended. IsIdle lets
        // OnProcessStop drop this subscriber later.
        if (myProcessesToMonitor.Count == 0) {
          ourLogger.Trace("subscriber {0}: nothing to monitor", GetHashCode());
          IsIdle = true;
          myOnSubscriptionFinished();
        }
      }

      public bool IsIdle { get; private set; }
    }

    private static readonly ILogger ourLogger = Logger.GetLogger<ChildProcessesMonitor>();

    [NotNull]
    private readonly IPriorityTaskGroup myPriorityTaskGroup;
    [NotNull]
    private readonly object myLockObject = new object();
    [NotNull]
    private readonly HashSet<Subscriber> mySubscribers = new HashSet<Subscriber>();
    [NotNull]
    private readonly ProcessTree myProcessTree = new ProcessTree();
    [NotNull]
    private readonly Dictionary<int, DateTime> myAheadCreatedMarks = new Dictionary<int, DateTime>();
    /// <summary>
    /// Marks are checked once a second, and a mark older than ten seconds is treated as a stopped
    /// process.
    /// </summary>
    private static readonly TimeSpan ourAheadMarkCheckInterval = TimeSpan.FromMilliseconds(1000);
    private static readonly TimeSpan ourAheadKillInterval = TimeSpan.FromMilliseconds(10000);

    public ChildProcessesMonitor(Lifetime lifetime,
                                 [NotNull] IEtwProcessesDataProvider etwProcessesDataProvider,
                                 [NotNull] IPriorityTaskScheduler taskScheduler) {
      // The handlers take the same lock as the public entry points, so only one thread at a time
      // changes the tree, the subscribers or the marks.
      etwProcessesDataProvider.OnProcessStart.Advise(lifetime, start => {
                                                                 lock (myLockObject) {
                                                                   OnProcessStart(
                                                                     start.ProcessId,
                                                                     start.ParentProcessId,
                                                                     start.ImageName);
                                                                 }
                                                               });

      etwProcessesDataProvider.OnProcessStop.Advise(lifetime, stop => {
                                                                lock (myLockObject) {
                                                                  OnProcessStop(
                                                                    stop.ProcessId);
                                                                }
                                                              });

      // Processing is started only after both handlers are attached.
      etwProcessesDataProvider.StartProcessing();

      var aheadLifetime = new AsyncLifetime(lifetime, "ChildProcessesMonitor ahead check lifetime");
      myPriorityTaskGroup = taskScheduler.CreateGroup(aheadLifetime);
      
      myPriorityTaskGroup.Schedule(CheckAheadMarks);
    }

    private void CheckAheadMarks(IExecutionController ec) {
      lock (myLockObject) {

        // Example: a mark made at T and checked at T+10.5s gives killTimestamp T+0.5s. T is
        // earlier than that, so the mark has expired.
        var killTimestamp = DateTime.Now - ourAheadKillInterval;
        // Only the first expired mark is handled per tick; any others wait for the following
        // ticks, about a second apart.
        var expiredMark = myAheadCreatedMarks.FirstOrNull(f => f.Value < killTimestamp);
        if (expiredMark != null) {
          ourLogger.Warn("No process created for ahead mark. pid:{0} ", expiredMark.Value.Key);

          // Stopping the stub id also removes its mark and prunes idle subscribers.
          OnProcessStop(expiredMark.Value.Key);
        }

      }

      // The check reschedules itself outside the lock. The group's lifetime token cancels both the
      // delay and the continuation, which ends the loop.
      Task.Delay(ourAheadMarkCheckInterval, myPriorityTaskGroup.Lifetime.Token)
          .ContinueWith(_ => myPriorityTaskGroup.Schedule(CheckAheadMarks), myPriorityTaskGroup.Lifetime.Token);
    }

    /// <summary>
    /// Start monitoring child processes of a given parent.
    /// 
    /// This code happens on analysis thread, this means that
    /// - executed in sequence (concurrent calls are busy locked and
    /// - we can't open foreign processes due to permission problems. ('opening process with an access that could be used to compromise the security of the system')
    ///
    /// </summary>
    public void StartChildProcessesMonitoring(
      int processId,
      Lifetime lifetime,
      Action<MonitoringProcessInfo> onChildProcess,
      Action onSubscriptionFinished) {

      lock (myLockObject) {

        ourLogger.Verbose("StartChildProcessesMonitoring processId:{0}", processId);

        var processInfo = myProcessTree.GetProcess(processId);
        
        if (processInfo == null) {
          ourLogger.Trace("No process found, create ahead");
          // The stub lets a subscription begin before its start event arrives. The mark lets
          // CheckAheadMarks stop the stub if no event confirms it.
          processInfo = myProcessTree.CreateProcessStub(processId);
          myAheadCreatedMarks.Add(processId, DateTime.Now);
        }

        var subscriber = new Subscriber(processInfo, onChildProcess, onSubscriptionFinished, myProcessTree.GetChildren(processId));
        mySubscribers.Add(subscriber);
        // Ending the caller's lifetime removes the subscriber from the set, so no further start
        // events reach it.
        lifetime.OnTermination(() => { StopMonitoring(subscriber); });
      }
    }

    private void StopMonitoring(Subscriber subscriber) {
      lock (myLockObject) {
        ourLogger.Trace("Remove subscriber {0}", subscriber.GetHashCode());
        mySubscribers.Remove(subscriber);
      }
    }

    private void OnProcessStart(int processId, int parentProcessId, string imageName) {
      ourLogger.Verbose("OnProcessStart processId:{0}, imageName {1}, parentProcessId {2}", processId, imageName, parentProcessId);

      // A start event that names a stub id, either as the new process or as its parent, confirms
      // that process, so the marks for both are cleared.
      TryRemoveAheadMark(processId);
      TryRemoveAheadMark(parentProcessId);
      // The tree is updated first so that subscribers receive the process object it returns.
      var newProcess = myProcessTree.OnProcessStart(processId, imageName, parentProcessId);
      
      foreach (var subscriber in mySubscribers) {
        subscriber.OnProcessStart(newProcess, parentProcessId);
      }
    }

    private void TryRemoveAheadMark(int processId) {
      if (!myAheadCreatedMarks.ContainsKey(processId)) {
        return;
      }
      ourLogger.Trace("Ahead created process found");
      myAheadCreatedMarks.Remove(processId);
    }

    private void OnProcessStop(int processId) {
      ourLogger.Verbose("OnProcessStop processId:{0}", processId);
      TryRemoveAheadMark(processId);
      myProcessTree.OnProcessStop(processId);
      // Subscribers that have gone idle are dropped here, since they can no longer match any
      // parent.
      mySubscribers.RemoveWhere(f => f.IsIdle);
    }
  }
}
