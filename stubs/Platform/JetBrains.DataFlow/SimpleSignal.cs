// Stand-in for the maker's data-flow library (JetBrains.DataFlow.ISimpleSignal, SimpleSignal): an event without a
// value whose handlers are advised for a lifetime.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public interface ISimpleSignal
  {
    string Id { get; }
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

    public void Advise(Lifetime lifetime, Action handler) => mySignal.Advise(lifetime, _ => handler());

    public override string ToString() => Id;
  }
}
