/*
 * Value holders that tell subscribers about every value set: a subscriber first gets the current
 * value, then each new one until its lifetime ends. The plain controller calls the handlers on the
 * thread that sets the value. The async controller hands every delivery to a group, whose queue
 * runs deliveries one at a time on the thread pool in the order they were posted, so providers
 * that share a group are notified in one combined order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.DataPipes
{
  public static partial class DataProviders
  {
    public static IDataController<T> Create<T>(T value) => new DataController<T>(value);

    /// <summary>
    /// Without a group the provider gets a queue of its own.
    /// </summary>
    public static IAsyncDataController<T> CreateAsync<T>(T value, IAsyncDataControllerGroup group = null) =>
      new AsyncDataController<T>(value, group ?? CreateAsyncGroup());

    public static IAsyncDataControllerGroup CreateAsyncGroup() => new AsyncDataControllerGroup();

    public static IDataController<T> AsDataController<T>(this T value) => Create(value);

    public static IDataProvider<T> AsDataProvider<T>(this T value) => Create(value);

    internal class DataController<T> : IDataController<T>
    {
      private readonly object myLock = new object();
      private readonly List<Action<T>> myHandlers = new List<Action<T>>();
      private T myValue;

      public DataController(T value)
      {
        myValue = value;
      }

      public T Value
      {
        get
        {
          lock (myLock) return myValue;
        }
        set
        {
          Action<T>[] handlers;
          // Handlers are copied under the lock and called outside it, so a handler may read Value,
          // advise or set again without deadlocking; every set notifies, even with an equal value.
          lock (myLock)
          {
            myValue = value;
            handlers = myHandlers.ToArray();
          }

          Deliver(() =>
          {
            foreach (var handler in handlers)
              handler(value);
          });
        }
      }

      public void Advise(Lifetime lifetime, Action<T> handler)
      {
        // A dead lifetime adds no handler and delivers nothing.
        if (!lifetime.IsAlive)
          return;

        // Only delivered while the subscription lives.
        Action<T> guarded = v =>
        {
          // Deliveries already handed out can run after the lifetime ends; this check drops them.
          if (lifetime.IsAlive)
            handler(v);
        };
        T current;
        // The handler is added and the current value read under one lock, so no set in between
        // goes unseen by the new subscriber.
        lock (myLock)
        {
          myHandlers.Add(guarded);
          current = myValue;
        }

        lifetime.OnTermination(() =>
        {
          lock (myLock) myHandlers.Remove(guarded);
        });
        // The current value goes through Deliver too, so async subscribers get it on the group's
        // queue like any later value.
        Deliver(() => guarded(current));
      }

      /// <summary>
      /// Synchronous by default; the async controller overrides this to post to its group.
      /// </summary>
      protected virtual void Deliver(Action action) => action();

      public override string ToString() => "DataProvider: " + Value;
    }

    private sealed class AsyncDataController<T> : DataController<T>, IAsyncDataController<T>
    {
      private readonly IAsyncDataControllerGroup myGroup;

      public AsyncDataController(T value, IAsyncDataControllerGroup group) : base(value)
      {
        myGroup = group;
      }

      protected override void Deliver(Action action) => myGroup.Post(action);
    }

    private sealed class AsyncDataControllerGroup : IAsyncDataControllerGroup
    {
      private readonly object myLock = new object();
      private readonly Queue<Action> myQueue = new Queue<Action>();
      private bool myIsRunning;

      public void Post(Action action)
      {
        lock (myLock)
        {
          myQueue.Enqueue(action);
          // Only a post into an idle group starts a runner; while one runs, later posts just
          // queue.
          if (myIsRunning)
            return;
          myIsRunning = true;
        }

        ThreadPool.QueueUserWorkItem(_ => Run());
      }

      private void Run()
      {
        while (true)
        {
          Action action;
          lock (myLock)
          {
            if (myQueue.Count == 0)
            {
              // The flag is cleared under the same lock that Post checks, so an action posted
              // right after is never left without a runner.
              myIsRunning = false;
              return;
            }

            action = myQueue.Dequeue();
          }

          try
          {
            action();
          }
          catch (Exception e)
          {
            // A failing action is logged and the loop goes on with the next one.
            JetBrains.Util.Logger.LogException(e);
          }
        }
      }
    }
  }
}
