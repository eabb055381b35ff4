// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Tasks.ITaskHost, TaskHost, ITaskBarrier,
// TaskJetProperties, StartMainRead,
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

    /// <summary>The pool's scheduler.</summary>
    TaskScheduler Scheduler { get; }

    TaskFactory Factory { get; }

    /// <summary>Runs the action as the scheduling says (main-thread work at once); cancelled when the lifetime has
    /// ended before. Tasks the action starts may attach to it.</summary>
    Task StartNew(Lifetime lifetime, Scheduling scheduling, Action action);

    Task<T> StartNew<T>(Lifetime lifetime, Scheduling scheduling, Func<T> function);

    /// <summary>A barrier for jobs of the lifetime; disposing it waits for them.</summary>
    ITaskBarrier CreateBarrier(Lifetime lifetime);

    /// <summary>A barrier of jobs for the lifetime.</summary>
    TaskBarrier CreateBarrier(Lifetime lifetime, Func<bool> checkForInterrupt, bool rethrowExceptions, bool processMessages);

    /// <summary>A task, not yet started, that runs the action unless the lifetime has ended or the check says to
    /// stop.</summary>
    Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled = null);

    Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled, TaskCreationOptions options, TaskJetProperties properties);

    /// <summary>Runs the function as the scheduling says; the task ends as the task the function started does.</summary>
    Task<T> StartNew<T>(Lifetime lifetime, Scheduling scheduling, Func<Task<T>> function);

    /// <summary>Starts a task the host made (see <see cref="TaskEx.Start"/>).</summary>
    void Start(Task task);
  }

  /// <summary>How the host runs a task (under the read lock, say).</summary>
  public class TaskJetProperties
  {
    public bool TakeReadLock { get; set; }
  }

  public interface ITaskBarrier : IDisposable
  {
    void EnqueueJob(Action job, object resolveContext = null);
  }

  public class TaskHost : ITaskHost
  {
    public TaskScheduler GuardedMainThreadScheduler { get; } = new MainThreadScheduler();

    public TaskScheduler Scheduler => TaskScheduler.Default;

    public TaskFactory Factory => Task.Factory;

    public Task StartNew(Lifetime lifetime, Scheduling scheduling, Action action) =>
      StartNew(lifetime, scheduling, () =>
      {
        action();
        return true;
      });

    public Task<T> StartNew<T>(Lifetime lifetime, Scheduling scheduling, Func<T> function)
    {
      if (!lifetime.IsAlive)
        return Task.FromCanceled<T>(new CancellationToken(true));
      return Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.None,
        scheduling == Scheduling.FreeThreaded ? TaskScheduler.Default : GuardedMainThreadScheduler);
    }

    public Task<T> StartNew<T>(Lifetime lifetime, Scheduling scheduling, Func<Task<T>> function) =>
      StartNew<Task<T>>(lifetime, scheduling, function).Unwrap();

    /// <summary>Runs the action at once as main-thread work.</summary>
    public void ExecuteOnMainThread(Action action) => ((MainThreadScheduler) GuardedMainThreadScheduler).Execute(action);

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

      public void Execute(Action action)
      {
        lock (myLock) action();
      }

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

    public ITaskBarrier CreateBarrier(Lifetime lifetime) => new TaskBarrier(lifetime);

    public TaskBarrier CreateBarrier(Lifetime lifetime, Func<bool> checkForInterrupt, bool rethrowExceptions, bool processMessages) =>
      new TaskBarrier(lifetime);

    public Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled = null) =>
      new Task(() =>
      {
        if (!lifetime.IsAlive || isCancelled != null && isCancelled()) throw new OperationCanceledException();
        action();
      });

    public Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled, TaskCreationOptions options, TaskJetProperties properties) =>
      Create(lifetime, action, isCancelled);

    public void Start(Task task) => TaskEx.Start(task, this);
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
