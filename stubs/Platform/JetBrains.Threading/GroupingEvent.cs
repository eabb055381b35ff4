// Stand-in for the maker's threading library (JetBrains.Threading.GroupingEvent): fires Outgoing once for a
// burst of incoming firings, the interval after the first of them, as main-thread work. Working, on a timer.
using System;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Threading
{
  public class GroupingEvent
  {
    private readonly object myLock = new object();
    private readonly Lifetime myLifetime;
    private readonly string myName;
    private readonly TimeSpan myInterval;
    private readonly IThreading myThreading;
    private readonly Action myAction;
    private readonly Property<bool> myIsWaiting;
    private readonly Timer myTimer;

    public GroupingEvent(Lifetime lifetime, string name, TimeSpan interval, IThreading threading, Action action)
    {
      myLifetime = lifetime;
      myName = name;
      myInterval = interval;
      myThreading = threading;
      myAction = action;
      Outgoing = new SimpleSignal(lifetime, name + ".Outgoing");
      myIsWaiting = new Property<bool>(lifetime, name + ".IsWaiting", false);
      myTimer = new Timer(_ => Fire());
      lifetime.OnTermination(myTimer.Dispose);
    }

    public ISimpleSignal Outgoing { get; }

    /// <summary>How long the event waits for more firings before passing them on.</summary>
    public TimeSpan Interval => myInterval;

    /// <summary>A later firing in the same burst moves the outgoing firing on.</summary>
    public void FireIncoming() => FireIncoming(true);

    public void FireIncomingDontProlongate() => FireIncoming(false);

    /// <summary>True from an incoming firing until its outgoing firing has been handled.</summary>
    public IProperty<bool> CreateIsWaitingProperty() => myIsWaiting;

    private void FireIncoming(bool prolongate)
    {
      lock (myLock)
      {
        if (!myLifetime.IsAlive || myIsWaiting.Value && !prolongate) return;
        myIsWaiting.Value = true;
        myTimer.Change(myInterval, Timeout.InfiniteTimeSpan);
      }
    }

    private void Fire() => myThreading.ExecuteOrQueue(myName, () =>
    {
      if (!myLifetime.IsAlive) return;
      Outgoing.Fire();
      myAction?.Invoke();
      lock (myLock) myIsWaiting.Value = false;
    });
  }
}
