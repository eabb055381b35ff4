// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable sources and signals):
// handlers advised for a lifetime receive every fired value until the lifetime ends.
using System;
using System.Collections.Generic;
using JetBrains.Core;
using JetBrains.Lifetimes;

namespace JetBrains.Collections.Viewable
{
  public interface ISource<out T>
  {
    void Advise(Lifetime lifetime, Action<T> handler);
  }

  public interface ISignal<T> : ISource<T>
  {
    void Fire(T value);
  }

  public class Signal<T> : ISignal<T>
  {
    private readonly object myLock = new object();
    private readonly List<Action<T>> myHandlers = new List<Action<T>>();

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
  }

  public static class SourceEx
  {
    public static void Advise(this ISource<Unit> source, Lifetime lifetime, Action handler) => source.Advise(lifetime, _ => handler());

    public static void Fire(this ISignal<Unit> signal) => signal.Fire(Unit.Instance);
  }
}
