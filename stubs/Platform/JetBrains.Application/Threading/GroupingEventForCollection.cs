// Stand-in for the IDE platform's grouping events (JetBrains.Application.Threading.GroupingEventForCollection): a
// collection whose adds and removes reach a target collection in batches, when a grouping event fires. Working.
using System;
using System.Collections.Generic;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  /// <summary>Changes queued here reach <see cref="TargetCollection"/> together when the grouping event fires.</summary>
  public class GroupingEventForCollection<T>
  {
    private readonly object myLock = new object();
    private readonly List<Action<IList<T>>> myPending = new List<Action<IList<T>>>();
    private readonly FreeThreadedGroupingEvent myEvent;

    public GroupingEventForCollection(Lifetime lifetime, Func<Lifetime, FreeThreadedGroupingEvent> createEvent)
    {
      myEvent = createEvent(lifetime);
      myEvent.Outgoing.Advise(lifetime, _ => Flush());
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
