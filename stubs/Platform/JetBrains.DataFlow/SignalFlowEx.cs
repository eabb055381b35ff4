// Stand-in for the maker's data-flow library (JetBrains.DataFlow: a signal fired into another; a handler that ignores
// the signal's value).
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class SignalFlowEx
  {
    /// <summary>Every firing of the source fires the target while the lifetime lives.</summary>
    public static void FlowInto(this ISimpleSignal source, Lifetime lifetime, ISimpleSignal target) =>
      source.Advise(lifetime, target.Fire);

    public static void Advise<T>(this ISignal<T> signal, Lifetime lifetime, Action handler) => signal.Advise(lifetime, value => handler());
  }
}
