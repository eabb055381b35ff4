using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.DataPipes
{
  /// <summary>
  /// Views that combine providers, and the bridges between providers and the data-flow properties and
  /// collections. A "safe" view logs what its function throws instead of passing it to the source.
  /// </summary>
  public static class DataProviderFlowEx
  {
    /// <summary>
    /// A view whose value is the function of both sources' values; a handler gets it now and when either
    /// changes, except where the function throws.
    /// </summary>
    public static IDataProvider<TResult> CombineSafe<T1, T2, TResult>(this IDataProvider<T1> first, IDataProvider<T2> second, Func<T1, T2, TResult> combine) =>
      Combine(first, second, combine, true);

    /// <summary>
    /// As CombineSafe; what the function throws is passed on.
    /// </summary>
    public static IDataProvider<TResult> Combine<T1, T2, TResult>(this IDataProvider<T1> first, IDataProvider<T2> second, Func<T1, T2, TResult> combine) =>
      Combine(first, second, combine, false);

    private static IDataProvider<TResult> Combine<T1, T2, TResult>(IDataProvider<T1> first, IDataProvider<T2> second, Func<T1, T2, TResult> combine, bool safe) =>
      new CombinedDataProvider<TResult>(() => combine(first.Value, second.Value), safe,
        (lifetime, changed) => first.Advise(lifetime, _ => changed()),
        (lifetime, changed) => second.Advise(lifetime, _ => changed()));

    public static IDataProvider<(T1, T2)> Combine<T1, T2>(this IDataProvider<T1> first, IDataProvider<T2> second) =>
      first.CombineSafe(second, (value1, value2) => (value1, value2));

    /// <summary>
    /// A view whose value holds the sources' values, in their order.
    /// </summary>
    public static IDataProvider<T[]> Combine<T>(this IEnumerable<IDataProvider<T>> sources)
    {
      var providers = sources.ToArray();
      return new CombinedDataProvider<T[]>(() => providers.Select(provider => provider.Value).ToArray(), true,
        providers.Select(provider => (Action<Lifetime, Action>) ((lifetime, changed) => provider.Advise(lifetime, _ => changed()))).ToArray());
    }

    public static void Subscribe<T1, T2>(this IDataProvider<(T1, T2)> source, Lifetime lifetime, Action<T1, T2> handler) =>
      source.Advise(lifetime, values => handler(values.Item1, values.Item2));

    /// <summary>
    /// Sets the property to the source's value, now and on each change while the lifetime lives.
    /// </summary>
    public static void FlowIntoProperty<T>(this IDataProvider<T> source, Lifetime lifetime, IProperty<T> property) =>
      source.Advise(lifetime, value => property.Value = value);

    /// <summary>
    /// The property's value as a provider, for handlers advised while the lifetime lives.
    /// </summary>
    public static IDataProvider<T> ToDataProvider<T>(this IProperty<T> property, Lifetime lifetime) => new PropertyDataProvider<T>(property, lifetime);

    public static IDataProvider<T> ToDataProvider<T>(this IProperty<T> property) => property.ToDataProvider(Lifetime.Eternal);

    /// <summary>
    /// A property that follows the controller and sets it when it is set itself, while the lifetime lives.
    /// </summary>
    public static IProperty<T> ToPropertyTwoWay<T>(this IDataController<T> controller, Lifetime lifetime, string id)
    {
      var property = new Property<T>(lifetime, id, controller.Value);
      controller.Advise(lifetime, value => property.Value = value);
      property.Change.Advise(lifetime, args => controller.Value = args.New);
      return property;
    }

    /// <summary>
    /// The number of items of the collection, as it changes while the lifetime lives.
    /// </summary>
    public static IDataProvider<int> CreateCountProvider<T>(this IReadonlyCollectionEvents<T> collection, Lifetime lifetime)
    {
      var count = DataProviders.Create(collection.Count);
      collection.AddRemove.Advise(lifetime, _ => count.Value = collection.Count);
      return count;
    }

    private sealed class CombinedDataProvider<T> : IDataProvider<T>
    {
      private readonly Func<T> myValue;
      private readonly bool mySafe;
      private readonly Action<Lifetime, Action>[] myAdvisers;

      public CombinedDataProvider(Func<T> value, bool safe, params Action<Lifetime, Action>[] advisers)
      {
        myValue = value;
        mySafe = safe;
        myAdvisers = advisers;
      }

      public T Value => myValue();

      /// <summary>
      /// The sources' first values, which they give while being advised, make one call with the value now.
      /// </summary>
      public void Advise(Lifetime lifetime, Action<T> handler)
      {
        var advising = true;
        Action changed = () =>
        {
          if (advising || !lifetime.IsAlive)
            return;
          Deliver(handler);
        };
        foreach (var advise in myAdvisers)
          advise(lifetime, changed);
        advising = false;
        Deliver(handler);
      }

      private void Deliver(Action<T> handler)
      {
        T value;
        try
        {
          value = myValue();
        }
        catch (Exception e) when (mySafe)
        {
          JetBrains.Util.Logger.LogException(e);
          return;
        }

        handler(value);
      }
    }

    private sealed class PropertyDataProvider<T> : IDataProvider<T>
    {
      private readonly IProperty<T> myProperty;
      private readonly Lifetime myLifetime;

      public PropertyDataProvider(IProperty<T> property, Lifetime lifetime)
      {
        myProperty = property;
        myLifetime = lifetime;
      }

      public T Value => myProperty.Value;

      public void Advise(Lifetime lifetime, Action<T> handler) => myProperty.Advise(Lifetime.Intersect(myLifetime, lifetime), handler);
    }
  }
}
