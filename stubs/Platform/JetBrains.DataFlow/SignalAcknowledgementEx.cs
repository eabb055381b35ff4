// Stand-in for the maker's data-flow library (JetBrains.DataFlow.Advise_NoAcknowledgement): a handler of a property's
// changes from now on, without the current value. Working.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class SignalAcknowledgementEx
  {
    public static void Advise_NoAcknowledgement<T>(this ISignal<PropertyChangedEventArgs<T>> change, Lifetime lifetime,
      Action<PropertyChangedEventArgs<T>> handler) => change.Advise(lifetime, handler);
  }
}
