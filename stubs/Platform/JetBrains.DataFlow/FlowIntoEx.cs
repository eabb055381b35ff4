// Stand-in for the maker's data-flow library (JetBrains.DataFlow): flows between properties and signals for a lifetime:
// a property's value into another property (now and on each change), a signal's firings into another signal, a flag
// that tells whether a property holds a value, a change that falls to the default, and handlers that take no arguments.
// Plain: working.
using System;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class FlowIntoEx
  {
    public static void FlowInto<T>(this IProperty<T> source, Lifetime lifetime, IViewableProperty<T> target) =>
      source.Advise(lifetime, value => target.Value = value);

    /// <summary>Both properties take each other's changes; the target starts with the source's value.</summary>
    public static void Bind<T>(this IProperty<T> source, Lifetime lifetime, IViewableProperty<T> target)
    {
      source.FlowInto(lifetime, target);
      target.Change.Advise(lifetime, value => source.Value = value);
    }

    public static void FlowInto<T>(this ISignal<T> source, Lifetime lifetime, ISignal<Unit> target) =>
      source.Advise(lifetime, _ => target.Fire(Unit.Instance));

    /// <summary>True while the property holds a value other than null.</summary>
    public static IProperty<bool> MakeFlag_NotNull<T>(this IProperty<T> property, Lifetime lifetime) where T : class
    {
      var flag = new Property<bool>(lifetime, property.Id + "::NotNull");
      property.Advise(lifetime, value => flag.Value = value != null);
      return flag;
    }

    /// <summary>The target takes the source's value when the grouping event lets its burst of changes through.</summary>
    public static void FlowInto_Grouped<T>(this IProperty<T> source, Lifetime lifetime, IProperty<T> target, JetBrains.Threading.GroupingEvent groupingEvent)
    {
      groupingEvent.Outgoing.Advise(lifetime, _ => target.Value = source.Value);
      source.Change.Advise(lifetime, _ => groupingEvent.FireIncoming());
      target.Value = source.Value;
    }

    public static void Advise<T>(this ISignal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action handler) =>
      change.Advise(lifetime, _ => handler());

    /// <summary>Calls the handler each time the property's value falls from a set one to its default.</summary>
    public static void Advise_FallingFront<T>(this ISignal<PropertyChangedEventArgs<T>> change, Lifetime lifetime, Action handler) =>
      change.Advise(lifetime, args =>
      {
        if (!EqualityComparer<T>.Default.Equals(args.Old, default(T)) && EqualityComparer<T>.Default.Equals(args.New, default(T)))
          handler();
      });
  }
}
