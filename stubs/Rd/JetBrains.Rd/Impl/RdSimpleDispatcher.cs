// Stand-in for the maker's protocol library (dispatchers): a queue of actions run one by one, either on the
// thread that calls Run (until the lifetime ends) or on a background thread of its own.
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Util;

#if RD_OLD_NAMES
namespace JetBrains.Platform.RdFramework.Impl
#else
namespace JetBrains.Rd.Impl
#endif
{
  public class RdSimpleDispatcher : IScheduler
  {
    private readonly Lifetime myLifetime;
    private readonly ILogger myLogger;
    private readonly Queue<Action> myQueue = new Queue<Action>();
    private Thread myThread;

    public RdSimpleDispatcher(Lifetime lifetime, ILogger logger, string id = null)
    {
      myLifetime = lifetime;
      myLogger = logger;
      lifetime.OnTermination(() => { lock (myQueue) Monitor.PulseAll(myQueue); });
    }

    public bool IsActive => myThread == Thread.CurrentThread;
    public bool OutOfOrderExecution => false;

    public void Queue(Action action)
    {
      lock (myQueue)
      {
        myQueue.Enqueue(action);
        Monitor.PulseAll(myQueue);
      }
    }

    /// <summary>Runs queued actions on this thread until the lifetime ends; an action's exception is logged.</summary>
    public void Run()
    {
      myThread = Thread.CurrentThread;
      while (true)
      {
        Action action;
        lock (myQueue)
        {
          while (myQueue.Count == 0 && myLifetime.IsAlive)
            Monitor.Wait(myQueue);
          if (!myLifetime.IsAlive) return;
          action = myQueue.Dequeue();
        }
        try
        {
          action();
        }
        catch (Exception e)
        {
          myLogger.Error(e);
        }
      }
    }
  }

  public class SimpleBackgroundThreadDispatcher : RdSimpleDispatcher
  {
    public SimpleBackgroundThreadDispatcher(Lifetime lifetime, ILogger logger, string id = null) : base(lifetime, logger, id)
    {
      new Thread(Run) {IsBackground = true, Name = id ?? nameof(SimpleBackgroundThreadDispatcher)}.Start();
    }

    /// <summary>The thread runs from the constructor on; kept for callers that start it explicitly.</summary>
    public void StartAsync()
    {
    }
  }
}
