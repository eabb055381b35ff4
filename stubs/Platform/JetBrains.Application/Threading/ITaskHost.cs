// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Tasks.ITaskHost, TaskHost, StartMainRead,
// FreeThreadedGroupingEvent): running work for a lifetime, and an event that groups bursts of firings. Plain: work
// for the main thread runs at once on the calling thread; free-threaded work runs on the pool.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading.Tasks
{
  public interface ITaskHost
  {
    /// <summary>Runs the work as the scheduling says; the task fails with whatever the work throws, an
    /// OperationCanceledException included, and is cancelled when the lifetime has ended before.</summary>
    Task StartNew(Lifetime lifetime, Scheduling scheduling, Func<Task> action);

    /// <summary>Runs continuations as main-thread work.</summary>
    TaskScheduler GuardedMainThreadScheduler { get; }

    /// <summary>A barrier of jobs for the lifetime.</summary>
    TaskBarrier CreateBarrier(Lifetime lifetime, Func<bool> checkForInterrupt, bool rethrowExceptions, bool processMessages);
  }

  public class TaskHost : ITaskHost
  {
    public TaskScheduler GuardedMainThreadScheduler { get; } = new MainThreadScheduler();

    public TaskBarrier CreateBarrier(Lifetime lifetime, Func<bool> checkForInterrupt, bool rethrowExceptions, bool processMessages) =>
      new TaskBarrier(lifetime);

    public Task StartNew(Lifetime lifetime, Scheduling scheduling, Func<Task> action)
    {
      if (!lifetime.IsAlive)
        return Task.FromCanceled(new CancellationToken(true));
      var result = new TaskCompletionSource<bool>();
      Task.Run(async () =>
      {
        try
        {
          await action();
          result.SetResult(true);
        }
        catch (Exception e)
        {
          result.SetException(e);
        }
      });
      return result.Task;
    }

    /// <summary>There is no message loop here: a task runs at once on the thread that queues it, one at a time.</summary>
    private sealed class MainThreadScheduler : TaskScheduler
    {
      private readonly object myLock = new object();

      protected override void QueueTask(Task task)
      {
        lock (myLock) TryExecuteTask(task);
      }

      protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
      {
        lock (myLock) return TryExecuteTask(task);
      }

      protected override IEnumerable<Task> GetScheduledTasks() => new Task[0];
    }
  }

  public static class MainReadEx
  {
    /// <summary>Runs the action if the lifetime lives; the task is cancelled if it does not.</summary>
    public static Task StartMainRead(this Lifetime lifetime, Action action)
    {
      if (!lifetime.IsAlive)
        return Task.FromCanceled(new CancellationToken(true));
      try
      {
        action();
        return Task.CompletedTask;
      }
      catch (Exception e)
      {
        return Task.FromException(e);
      }
    }
  }

  public enum GroupingEventProlongation
  {
    None
  }

  /// <summary>Fires Outgoing once for a burst of incoming firings, the given interval after the first of them.</summary>
  public class FreeThreadedGroupingEvent
  {
    private readonly object myLock = new object();
    private readonly Lifetime myLifetime;
    private readonly TimeSpan myInterval;
    private readonly Signal<Unit> myOutgoing;
    private Timer myTimer;

    public FreeThreadedGroupingEvent(Lifetime lifetime, ITaskHost tasks, GroupingEventProlongation prolongation, TimeSpan interval)
    {
      myLifetime = lifetime;
      myInterval = interval;
      myOutgoing = new Signal<Unit>(lifetime, nameof(FreeThreadedGroupingEvent));
      lifetime.OnTermination(() =>
      {
        lock (myLock)
        {
          myTimer?.Dispose();
          myTimer = null;
        }
      });
    }

    public ISignal<Unit> Outgoing => myOutgoing;

    public void FireIncoming()
    {
      lock (myLock)
      {
        if (!myLifetime.IsAlive) return;
        if (myTimer == null)
          myTimer = new Timer(_ => FireOutgoing(), null, myInterval, Timeout.InfiniteTimeSpan);
      }
    }

    /// <summary>Fires Outgoing now; a pending grouped firing is dropped.</summary>
    public void FireOutgoing()
    {
      lock (myLock)
      {
        myTimer?.Dispose();
        myTimer = null;
        if (!myLifetime.IsAlive) return;
      }
      myOutgoing.Fire(Unit.Instance);
    }
  }
}
