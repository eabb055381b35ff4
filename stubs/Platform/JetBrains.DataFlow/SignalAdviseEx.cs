// Stand-in for the maker's data-flow library (JetBrains.DataFlow): advising a property's change signal with a
// handler that takes no arguments, for every new value or without acknowledging the current one (a collection's adds:
// CollectionEventsViewEx.Advise_Add).
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class SignalAdviseEx
  {
    public static void Advise_HasNew<T>(this ISignal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action handler) =>
      change.Advise(lifetime, args => handler());

    public static void Advise_NoAcknowledgement<T>(this ISignal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action handler) =>
      change.Advise(lifetime, args => handler());
  }
}
