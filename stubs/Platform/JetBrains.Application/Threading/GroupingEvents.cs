// Stand-in for the IDE platform's grouping events (JetBrains.Application.Threading: IShellLocks.GroupingEvents,
// GroupingEvent, GroupingEventForCollection, BeLt): an event that fires once after the given delay however often it
// was raised meanwhile, and a collection whose adds and removes reach a target collection in such batches. Working:
// the delay runs on a timer.
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  /// <summary>The kinds of lifetime the grouping events of the shell are kept for.</summary>
  public enum BeLt
  {
    Global,
  }

  public class GroupingEventHosts
  {
    private readonly GroupingEventHost myHost = new GroupingEventHost();

    public GroupingEventHost this[BeLt kind] => myHost;
  }

  public class GroupingEventHost
  {
    public GroupingEvent CreateEvent(Lifetime lifetime, string name, TimeSpan delay) => new GroupingEvent(lifetime, name, delay);
  }

  public class GroupingEvent
  {
    private readonly object myLock = new object();
    private readonly Lifetime myLifetime;
    private readonly TimeSpan myDelay;
    private Timer myTimer;

    public GroupingEvent(Lifetime lifetime, string name, TimeSpan delay)
    {
      myLifetime = lifetime;
      myDelay = delay;
      Name = name;
      Outgoing = new SimpleSignal(lifetime, name + ".Outgoing");
      lifetime.OnTermination(() =>
      {
        lock (myLock) myTimer?.Dispose();
      });
    }

    public string Name { get; }

    /// <summary>Fired once for each batch of <see cref="FireIncoming"/> calls, the delay after the first.</summary>
    public ISimpleSignal Outgoing { get; }

    public void FireIncoming()
    {
      lock (myLock)
      {
        if (myTimer != null || !myLifetime.IsAlive) return;
        myTimer = new Timer(_ =>
        {
          lock (myLock)
          {
            myTimer.Dispose();
            myTimer = null;
          }
          if (myLifetime.IsAlive)
            Outgoing.Fire();
        }, null, myDelay, Timeout.InfiniteTimeSpan);
      }
    }
  }

  /// <summary>Changes queued here reach <see cref="TargetCollection"/> together when the grouping event fires.</summary>
  public class GroupingEventForCollection<T>
  {
    private readonly object myLock = new object();
    private readonly List<Action<IList<T>>> myPending = new List<Action<IList<T>>>();
    private readonly GroupingEvent myEvent;

    public GroupingEventForCollection(Lifetime lifetime, Func<Lifetime, GroupingEvent> createEvent)
    {
      myEvent = createEvent(lifetime);
      myEvent.Outgoing.Advise(lifetime, Flush);
    }

    public IList<T> TargetCollection { get; set; }

    /// <summary>Runs after each batch has reached the target.</summary>
    public Action AfterOutgoingEvent { get; set; }

    public void EnqueueAdd(T item) => Enqueue(target => target.Add(item));

    public void EnqueueRemoveAll(Func<T, bool> predicate) => Enqueue(target =>
    {
      for (var i = target.Count - 1; i >= 0; i--)
        if (predicate(target[i]))
          target.RemoveAt(i);
    });

    private void Enqueue(Action<IList<T>> change)
    {
      lock (myLock) myPending.Add(change);
      myEvent.FireIncoming();
    }

    private void Flush()
    {
      Action<IList<T>>[] changes;
      lock (myLock)
      {
        changes = myPending.ToArray();
        myPending.Clear();
      }
      foreach (var change in changes)
        change(TargetCollection);
      AfterOutgoingEvent?.Invoke();
    }
  }
}
