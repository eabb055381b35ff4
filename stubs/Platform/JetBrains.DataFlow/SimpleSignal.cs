// Stand-in for the maker's data-flow library (JetBrains.DataFlow.ISimpleSignal, SimpleSignal): an event without a
// value (a signal of Unit) whose handlers are advised for a lifetime.
using System;
using JetBrains.Core;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public interface ISimpleSignal : ISignal<Unit>
  {
    void Fire();
    void Advise(Lifetime lifetime, Action handler);
  }

  public class SimpleSignal : ISimpleSignal
  {
    private readonly Signal<bool> mySignal;

    public SimpleSignal(string id)
    {
      mySignal = new Signal<bool>(id);
    }

    public SimpleSignal(Lifetime lifetime, string id)
    {
      mySignal = new Signal<bool>(lifetime, id);
    }

    public string Id => mySignal.Id;

    public void Fire() => mySignal.Fire(true);

    public void Fire(Unit value) => Fire();

    public void Advise(Lifetime lifetime, Action handler) => mySignal.Advise(lifetime, _ => handler());

    public void Advise(Lifetime lifetime, Action<Unit> handler) => mySignal.Advise(lifetime, _ => handler(Unit.Instance));

    public override string ToString() => Id;
  }
}
