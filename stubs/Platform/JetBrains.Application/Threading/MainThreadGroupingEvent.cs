// Stand-in for the IDE platform's grouping events on the UI thread (JetBrains.Application.Threading, the events that
// IThreading.GroupingEvents makes): lets a burst of incoming firings out as one outgoing firing on the UI thread.
// Plain: each incoming firing goes out at once, on the thread that fired it.
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public class MainThreadGroupingEvent
  {
    public MainThreadGroupingEvent(Lifetime lifetime, string name)
    {
      Incoming = new Signal<Unit>(lifetime, name + "::Incoming");
      Outgoing = new Signal<Unit>(lifetime, name + "::Outgoing");
      Incoming.Advise(lifetime, _ => Outgoing.Fire(Unit.Instance));
    }

    public ISignal<Unit> Incoming { get; }
    public ISignal<Unit> Outgoing { get; }
  }
}
