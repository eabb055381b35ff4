/*
 * Runs functions on dedicated threads and reports each result through a task. Groups turn
 * functions into work items bound to the group's own lifetime. Enqueue adds an item to the
 * scheduler's FIFO queue and wakes one waiting worker, and workers take items in order and run
 * them outside the lock. Each task is completed through TrySet calls, so only the first outcome
 * counts: the result, the exception, or cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.Tasks.Impl
{
  /// <summary>
  /// A fixed number of worker threads take the scheduled tasks from one queue. The workers stop when
  /// the scheduler's lifetime ends, and the tasks left in the queue are cancelled.
  /// </summary>
  public class PriorityTaskScheduler : IPriorityTaskScheduler
  {
    private readonly object myLock = new object();
    private readonly Queue<WorkItem> myQueue = new Queue<WorkItem>();
    private readonly AsyncLifetime myLifetime;

    public PriorityTaskScheduler(AsyncLifetime asyncLifetime, int concurrencyLevel, bool isBackground)
    {
      myLifetime = asyncLifetime;
      // One thread per concurrency level, named after the lifetime plus its index: worker 0,
      // worker 1 and so on.
      for (var i = 0; i < concurrencyLevel; i++)
      {
        new Thread(Work)
        {
          IsBackground = isBackground,
          Name = $"{asyncLifetime.Name} worker {i}"
        }.Start();
      }

      asyncLifetime.Lifetime.OnTermination(() =>
      {
        // Wakes every waiting worker so each one sees the ended lifetime and leaves.
        lock (myLock) Monitor.PulseAll(myLock);
      });
    }

    public IPriorityTaskGroup CreateGroup(AsyncLifetime lifetime) => new Group(this, lifetime);

    private void Enqueue(WorkItem item)
    {
      lock (myLock)
      {
        // Once the scheduler's lifetime has ended no worker will take the item, so it is cancelled
        // at once.
        if (!myLifetime.IsAlive)
        {
          item.Cancel();
          return;
        }

        myQueue.Enqueue(item);
        // One item, one worker woken.
        Monitor.Pulse(myLock);
      }
    }

    private void Work()
    {
      while (true)
      {
        WorkItem item;
        lock (myLock)
        {
          // Waits in a loop because a wake-up may come from termination, or may find the queue
          // already emptied by another worker.
          while (myQueue.Count == 0 && myLifetime.IsAlive)
            Monitor.Wait(myLock);

          if (!myLifetime.IsAlive)
          {
            // At termination the items still waiting are cancelled; the first worker here drains
            // the queue, and the others find it empty.
            while (myQueue.Count > 0)
              myQueue.Dequeue().Cancel();
            return;
          }

          item = myQueue.Dequeue();
        }

        // Runs outside the lock so other workers can take items meanwhile.
        item.Run();
      }
    }

    private abstract class WorkItem
    {
      public abstract void Run();
      public abstract void Cancel();
    }

    /// <summary>
    /// The item is itself the controller handed to the function, and it exposes the group's
    /// cancellation token.
    /// </summary>
    private sealed class WorkItem<T> : WorkItem, IExecutionController
    {
      private readonly AsyncLifetime myGroupLifetime;
      private readonly Func<IExecutionController, T> myFunction;
      /// <summary>
      /// Continuations run asynchronously, so completing a task never runs awaiting code on the
      /// worker thread.
      /// </summary>
      public readonly TaskCompletionSource<T> Completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

      public WorkItem(AsyncLifetime groupLifetime, Func<IExecutionController, T> function)
      {
        myGroupLifetime = groupLifetime;
        myFunction = function;
      }

      public CancellationToken Token => myGroupLifetime.Token;

      public override void Run()
      {
        // An item whose group was cancelled while it waited is not run at all.
        if (Token.IsCancellationRequested)
        {
          Cancel();
          return;
        }

        try
        {
          Completion.TrySetResult(myFunction(this));
        }
        catch (OperationCanceledException)
        {
          // Any OperationCanceledException counts as cancellation, whichever token raised it.
          Cancel();
        }
        catch (Exception e)
        {
          Completion.TrySetException(e);
        }
      }

      public override void Cancel() => Completion.TrySetCanceled();
    }

    private sealed class Group : IPriorityTaskGroup
    {
      private readonly PriorityTaskScheduler myScheduler;

      public Group(PriorityTaskScheduler scheduler, AsyncLifetime lifetime)
      {
        myScheduler = scheduler;
        Lifetime = lifetime;
      }

      public AsyncLifetime Lifetime { get; }

      /// <summary>
      /// An action becomes a function returning null, so both overloads share one path.
      /// </summary>
      public Task Schedule(Action<IExecutionController> action) =>
        Schedule<object>(ec =>
        {
          action(ec);
          return null;
        });

      public Task<T> Schedule<T>(Func<IExecutionController, T> function)
      {
        var item = new WorkItem<T>(Lifetime, function);
        // A dead group cancels the item without queuing it.
        if (!Lifetime.IsAlive)
          item.Cancel();
        else
          myScheduler.Enqueue(item);
        return item.Completion.Task;
      }
    }
  }
}
