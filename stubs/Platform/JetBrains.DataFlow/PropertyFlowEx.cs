// Stand-in for the maker's data-flow library (JetBrains.DataFlow: flowing a property into another, handling new
// non-null values; following every value with a nested lifetime is PropertyWhenEx's).
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class PropertyFlowEx
  {
    /// <summary>The target takes the source's value, converted, now and on every change while the lifetime lives.</summary>
    public static void FlowInto<TSource, TTarget>(this IProperty<TSource> source, Lifetime lifetime, IProperty<TTarget> target,
      Func<TSource, TTarget> convert)
    {
      if (!lifetime.IsAlive) return;
      target.Value = convert(source.Value);
      source.Change.Advise(lifetime, args => target.Value = convert(args.New));
    }

    public static void FlowInto<T>(this IProperty<T> source, Lifetime lifetime, IProperty<T> target) => source.FlowInto(lifetime, target, x => x);

    public static void Advise_NewNotNull<T>(this ISignal<PropertyChangedEventArgs<T>> change, Lifetime lifetime,
      Action<PropertyChangedEventArgs<T>> handler) where T : class =>
      change.Advise(lifetime, args => { if (args.New != null) handler(args); });
  }
}
