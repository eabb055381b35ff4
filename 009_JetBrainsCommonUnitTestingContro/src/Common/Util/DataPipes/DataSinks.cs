using System;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Common.Util.DataPipes
{
  /// <summary>
  /// The latest value of a provider, kept for as long as the lifetime it was made for lives.
  /// </summary>
  public interface IDataSink<T>
  {
    T Value { get; }
  }

  public static class DataSinks
  {
    public static IDataSink<T> ToSink<T>(this IDataProvider<T> provider, Lifetime lifetime)
    {
      var sink = new DataSink<T>();
      provider.Advise(lifetime, value => sink.Value = value);
      return sink;
    }

    /// <summary>
    /// A view whose value is the function of the source's value; the default value stands for a null source value
    /// and for a function that throws (the exception is logged).
    /// </summary>
    public static IDataProvider<TResult> TransformSafe<TSource, TResult>(this IDataProvider<TSource> source, Func<TSource, TResult> transform,
      TResult defaultValue) =>
      source.Transform(value =>
      {
        if (value == null)
          return defaultValue;
        try
        {
          return transform(value);
        }
        catch (Exception e)
        {
          Logger.LogException(e);
          return defaultValue;
        }
      });

    public static IDataProvider<bool> Invert(this IDataProvider<bool> source) => source.Transform(value => !value);

    /// <summary>
    /// A view whose value is the function of the two sources' values; a handler gets it anew whenever either changes.
    /// </summary>
    public static IDataProvider<TResult> Combine<T1, T2, TResult>(this IDataProvider<T1> first, IDataProvider<T2> second, Func<T1, T2, TResult> combine) =>
      new CombinedDataProvider<T1, T2, TResult>(first, second, combine);

    /// <summary>
    /// A view of a property: its value, and its new values as they are set.
    /// </summary>
    public static IDataProvider<T> ToDataProvider<T>(this IProperty<T> property) => new PropertyDataProvider<T>(property);

    private sealed class DataSink<T> : IDataSink<T>
    {
      private readonly object myLock = new object();
      private T myValue;

      public T Value
      {
        get
        {
          lock (myLock) return myValue;
        }
        set
        {
          lock (myLock) myValue = value;
        }
      }
    }

    private sealed class CombinedDataProvider<T1, T2, TResult> : IDataProvider<TResult>
    {
      private readonly IDataProvider<T1> myFirst;
      private readonly IDataProvider<T2> mySecond;
      private readonly Func<T1, T2, TResult> myCombine;

      public CombinedDataProvider(IDataProvider<T1> first, IDataProvider<T2> second, Func<T1, T2, TResult> combine)
      {
        myFirst = first;
        mySecond = second;
        myCombine = combine;
      }

      public TResult Value => myCombine(myFirst.Value, mySecond.Value);

      public void Advise(Lifetime lifetime, Action<TResult> handler)
      {
        // The sources deliver their current values while being advised; the handler gets the combined one once.
        var advising = true;
        myFirst.Advise(lifetime, _ =>
        {
          if (!advising) handler(Value);
        });
        mySecond.Advise(lifetime, _ =>
        {
          if (!advising) handler(Value);
        });
        advising = false;
        handler(Value);
      }
    }

    private sealed class PropertyDataProvider<T> : IDataProvider<T>
    {
      private readonly IProperty<T> myProperty;

      public PropertyDataProvider(IProperty<T> property)
      {
        myProperty = property;
      }

      public T Value => myProperty.Value;

      public void Advise(Lifetime lifetime, Action<T> handler) => myProperty.Advise(lifetime, handler);
    }
  }
}
