// Stand-in for the maker's data-flow library (JetBrains.DataFlow signals): an event whose handlers are
// advised for a lifetime and dropped when it ends.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public interface ISignal<T>
  {
    string Id { get; }
    void Fire(T value);
    void Advise(Lifetime lifetime, Action<T> handler);
  }

  public class Signal<T> : ISignal<T>
  {
    private readonly object myLock = new object();
    private readonly List<Action<T>> myHandlers = new List<Action<T>>();

    public Signal(string id)
    {
      Id = id;
    }

    public Signal(Lifetime lifetime, string id) : this(id)
    {
      lifetime.OnTermination(() => { lock (myLock) myHandlers.Clear(); });
    }

    public string Id { get; }

    public void Fire(T value)
    {
      Action<T>[] handlers;
      lock (myLock) handlers = myHandlers.ToArray();
      foreach (var handler in handlers)
        handler(value);
    }

    public void Advise(Lifetime lifetime, Action<T> handler)
    {
      if (!lifetime.IsAlive) return;
      lock (myLock) myHandlers.Add(handler);
      lifetime.OnTermination(() => { lock (myLock) myHandlers.Remove(handler); });
    }

    public override string ToString() => Id;
  }
}
