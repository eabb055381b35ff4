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
  }
}
