using System;
using System.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.DataPipes
{
  public static class DataProviderEx
  {
    /// <summary>
    /// A view whose value is the function of the source's value.
    /// </summary>
    public static IDataProvider<TResult> Transform<TSource, TResult>(this IDataProvider<TSource> source, Func<TSource, TResult> transform) =>
      new TransformedDataProvider<TSource, TResult>(source, transform);

    /// <summary>
    /// A view that delivers the source's values on the thread of the synchronization context current
    /// at this call, the main thread when called there; without a context they are delivered where
    /// they arrive.
    /// </summary>
    public static IDataProvider<T> SwitchToMainThread<T>(this IDataProvider<T> source) =>
      new ContextDataProvider<T>(source, SynchronizationContext.Current);

    /// <summary>
    /// Calls the action once, with the first value (the current one included) that the predicate
    /// accepts, then unsubscribes.
    /// </summary>
    public static void SubscribeFirst<T>(this IDataProvider<T> source, Lifetime lifetime, Func<T, bool> predicate, Action<T> action)
    {
      var subscription = lifetime.CreateNested();
      var done = 0;
      source.Advise(subscription.Lifetime, value =>
      {
        if (!predicate(value) || Interlocked.Exchange(ref done, 1) != 0)
          return;
        subscription.Terminate();
        action(value);
      });
    }

    /// <summary>
    /// Calls the handler with each value and a lifetime that ends when the next value arrives or the
    /// given lifetime ends.
    /// </summary>
    public static void SubscribeWithLifetimeSafe<T>(this IDataProvider<T> source, Lifetime lifetime, Action<Lifetime, T> handler)
    {
      var valueLifetimes = new SequentialLifetimes(lifetime);
      source.Advise(lifetime, value => handler(valueLifetimes.Next(), value));
    }

    /// <summary>
    /// An async provider whose value is the function of the two sources' latest values; it is
    /// recomputed whenever either changes.
    /// </summary>
    public static IAsyncDataProvider<TResult> Combine<T1, T2, TResult>(this IAsyncDataProvider<T1> first, IAsyncDataProvider<T2> second,
      Func<T1, T2, TResult> combine)
    {
      var result = DataProviders.CreateAsync(combine(first.Value, second.Value));
      Action<object> update = _ => result.Value = combine(first.Value, second.Value);
      first.Advise(Lifetime.Eternal, v => update(v));
      second.Advise(Lifetime.Eternal, v => update(v));
      return result;
    }

    private sealed class TransformedDataProvider<TSource, TResult> : IDataProvider<TResult>
    {
      private readonly IDataProvider<TSource> mySource;
      private readonly Func<TSource, TResult> myTransform;

      public TransformedDataProvider(IDataProvider<TSource> source, Func<TSource, TResult> transform)
      {
        mySource = source;
        myTransform = transform;
      }

      public TResult Value => myTransform(mySource.Value);

      public void Advise(Lifetime lifetime, Action<TResult> handler) => mySource.Advise(lifetime, v => handler(myTransform(v)));
    }

    private sealed class ContextDataProvider<T> : IDataProvider<T>
    {
      private readonly IDataProvider<T> mySource;
      private readonly SynchronizationContext myContext;

      public ContextDataProvider(IDataProvider<T> source, SynchronizationContext context)
      {
        mySource = source;
        myContext = context;
      }

      public T Value => mySource.Value;

      public void Advise(Lifetime lifetime, Action<T> handler)
      {
        if (myContext == null)
        {
          mySource.Advise(lifetime, handler);
          return;
        }

        mySource.Advise(lifetime, v => myContext.Post(_ =>
        {
          if (lifetime.IsAlive)
            handler(v);
        }, null));
      }
    }
  }
}
