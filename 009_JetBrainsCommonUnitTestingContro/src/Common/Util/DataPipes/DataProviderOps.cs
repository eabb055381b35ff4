using System;
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.DataPipes
{
  /// <summary>
  /// Subscriptions, logic and property bridges of data providers: what a view built on the providers of a snapshot
  /// calls (combining two, flowing into a property and the two-way property are in DataProviderFlowEx).
  /// </summary>
  public static class DataProviderOps
  {
    /// <summary>Calls the handler with the current value, then with each new one, while the lifetime lives.</summary>
    public static void Subscribe<T>(this IDataProvider<T> source, Lifetime lifetime, Action<T> handler) => source.Advise(lifetime, handler);

    /// <summary>As Subscribe; an exception of the handler is logged, not passed on.</summary>
    public static void SubscribeSafe<T>(this IDataProvider<T> source, Lifetime lifetime, Action<T> handler) =>
      source.Advise(lifetime, value =>
      {
        try
        {
          handler(value);
        }
        catch (Exception e)
        {
          JetBrains.Util.Logger.LogException(e);
        }
      });

    /// <summary>The current value.</summary>
    public static T GetValue<T>(this IDataProvider<T> source) => source.Value;

    public static IDataProvider<TResult> Transform<T1, T2, TResult>(this IDataProvider<(T1, T2)> source, Func<T1, T2, TResult> transform) =>
      source.Transform(value => transform(value.Item1, value.Item2));

    /// <summary>As TransformSafe with the type's default value.</summary>
    public static IDataProvider<TResult> TransformSafe<TSource, TResult>(this IDataProvider<TSource> source, Func<TSource, TResult> transform) =>
      source.TransformSafe(transform, default(TResult));

    public static IDataProvider<bool> And(this IDataProvider<bool> first, IDataProvider<bool> second) => first.Combine(second, (a, b) => a && b);

    public static IDataProvider<bool> Or(this IDataProvider<bool> first, IDataProvider<bool> second) => first.Combine(second, (a, b) => a || b);

    /// <summary>The values of the provider that the source's value is, following each new one.</summary>
    public static IDataProvider<T> Flatten<T>(this IDataProvider<IDataProvider<T>> source) => new FlattenedDataProvider<T>(source);

    /// <summary>A property that takes the provider's values while the lifetime lives.</summary>
    public static IProperty<T> ToProperty<T>(this IDataProvider<T> source, Lifetime lifetime, string id)
    {
      var property = new Property<T>(lifetime, id);
      source.FlowIntoProperty(lifetime, property);
      return property;
    }

    /// <summary>The property of the front end's model takes the provider's values while the lifetime lives.</summary>
    public static void BindToRd<T>(this IDataProvider<T> source, Lifetime lifetime, IViewableProperty<T> target) =>
      source.Advise(lifetime, value => target.Value = value);

    /// <summary>As BindToRd, each value converted first.</summary>
    public static void BindToRd<T, TTarget>(this IDataProvider<T> source, Lifetime lifetime, IViewableProperty<TTarget> target,
      Func<Lifetime, T, TTarget> convert) =>
      source.Advise(lifetime, value => target.Value = convert(lifetime, value));

    /// <summary>The controller and the model's property take each other's new values; the property starts with the controller's.</summary>
    public static void BindTwoWayRd<T>(this IDataController<T> source, Lifetime lifetime, IViewableProperty<T> target)
    {
      source.BindToRd(lifetime, target);
      target.Change.Advise(lifetime, value =>
      {
        if (!Equals(source.Value, value))
          source.Value = value;
      });
    }

    /// <summary>A provider of the front end's property, while the lifetime lives.</summary>
    public static IDataProvider<T> ToDataProvider<T>(this IReadonlyProperty<T> property, Lifetime lifetime)
    {
      var result = DataProviders.Create(property.Value);
      property.Change.Advise(lifetime, value => result.Value = value);
      return result;
    }

    private sealed class FlattenedDataProvider<T> : IDataProvider<T>
    {
      private readonly IDataProvider<IDataProvider<T>> mySource;

      public FlattenedDataProvider(IDataProvider<IDataProvider<T>> source)
      {
        mySource = source;
      }

      public T Value
      {
        get
        {
          var inner = mySource.Value;
          return inner == null ? default(T) : inner.Value;
        }
      }

      public void Advise(Lifetime lifetime, Action<T> handler)
      {
        var innerLifetimes = new SequentialLifetimes(lifetime);
        mySource.Advise(lifetime, inner =>
        {
          var innerLifetime = innerLifetimes.Next();
          if (inner == null)
            handler(default(T));
          else
            inner.Advise(innerLifetime, handler);
        });
      }
    }
  }

  public static class CombineEx
  {
    public static IDataProvider<(T1, T2)> Combine<T1, T2>(IDataProvider<T1> first, IDataProvider<T2> second) => first.Combine(second);

    public static IDataProvider<TResult> Combine<T1, T2, T3, T4, TResult>(IDataProvider<T1> first, IDataProvider<T2> second, IDataProvider<T3> third,
      IDataProvider<T4> fourth, Func<T1, T2, T3, T4, TResult> combine) =>
      first.Combine(second).Combine(third.Combine(fourth), (a, b) => combine(a.Item1, a.Item2, b.Item1, b.Item2));
  }

  public static class ConstructorEx
  {
    public static IDataProvider<T> AsDataProvider<T>(T value) => DataProviders.Create(value);
  }

  public static partial class DataProviders
  {
    public static IDataProvider<bool> False => Create(false);

    public static IDataProvider<bool> True => Create(true);
  }
}
