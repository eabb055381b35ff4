// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Tasks.ITaskHost, TaskHost, StartMainRead,
// FreeThreadedGroupingEvent): running work for a lifetime, and an event that groups bursts of firings. Plain: work
// for the main thread runs at once on the calling thread.
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading.Tasks
{
  public interface ITaskHost
  {
    /// <summary>A barrier for jobs of the lifetime; disposing it waits for them.</summary>
    ITaskBarrier CreateBarrier(Lifetime lifetime);

    /// <summary>A task, not yet started, that runs the action unless the lifetime has ended or the check says to
    /// stop.</summary>
    Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled = null);

    /// <summary>Where continuations for the main thread run: here at once, on the thread that completes the task.</summary>
    TaskScheduler GuardedMainThreadScheduler { get; }

    Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled, TaskCreationOptions options, TaskJetProperties properties);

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
    public ITaskBarrier CreateBarrier(Lifetime lifetime) => new Barrier(lifetime);

    public Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled = null) =>
      new Task(() =>
      {
        if (!lifetime.IsAlive || isCancelled != null && isCancelled()) throw new OperationCanceledException();
        action();
      });

    public TaskScheduler GuardedMainThreadScheduler { get; } = new InlineTaskScheduler();

    public Task Create(Lifetime lifetime, Action action, Func<bool> isCancelled, TaskCreationOptions options, TaskJetProperties properties) =>
      Create(lifetime, action, isCancelled);

    public void Start(Task task) => TaskEx.Start(task, this);

    /// <summary>Runs each task at once on the thread that queues it.</summary>
    private sealed class InlineTaskScheduler : TaskScheduler
    {
      protected override void QueueTask(Task task) => TryExecuteTask(task);
      protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
      protected override System.Collections.Generic.IEnumerable<Task> GetScheduledTasks() => new Task[0];
    }

    /// <summary>Runs each job at once on the calling thread, while the lifetime lives.</summary>
    private sealed class Barrier : ITaskBarrier
    {
      private readonly Lifetime myLifetime;

      public Barrier(Lifetime lifetime)
      {
        myLifetime = lifetime;
      }

      public void EnqueueJob(Action job, object resolveContext = null)
      {
        if (myLifetime.IsAlive) job();
      }

      public void Dispose()
      {
      }
    }
  }

  public static class TaskEx
  {
    /// <summary>Starts a task the host made; here it runs at once on the calling thread.</summary>
    public static void Start(Task task, ITaskHost taskHost) => task.RunSynchronously(TaskScheduler.Default);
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
