using System;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.DataPipes
{
  /// <summary>
  /// A data provider that hands on the values of a source that can be replaced; handlers advised on it stay advised
  /// across replacements and get the new source's values.
  /// </summary>
  public interface IDataProxy<T> : IDataProvider<T>
  {
  }

  /// <summary>
  /// A provider whose source is set from outside.
  /// </summary>
  public interface ISetProvider<T>
  {
    IDataProvider<T> Source { get; set; }
  }

  public static partial class DataProviders
  {
    /// <summary>
    /// A proxy with no source yet; its value is the default until a source is set.
    /// </summary>
    public static IDataProxy<T> CreateProxy<T>() => new DataProxy<T>();

    /// <summary>
    /// A provider whose value is always the default of its type.
    /// </summary>
    public static IDataProvider<T> Null<T>() => Create(default(T));

    private sealed class DataProxy<T> : IDataProxy<T>, ISetProvider<T>
    {
      private readonly object myLock = new object();
      private readonly DataController<T> myValue = new DataController<T>(default(T));
      private IDataProvider<T> mySource;
      private LifetimeDefinition mySourceSubscription;

      public IDataProvider<T> Source
      {
        get
        {
          lock (myLock) return mySource;
        }
        set
        {
          var subscription = new LifetimeDefinition();
          LifetimeDefinition previous;
          lock (myLock)
          {
            previous = mySourceSubscription;
            mySourceSubscription = subscription;
            mySource = value;
          }

          // The previous source's values stop reaching the handlers before the new source's arrive.
          previous?.Terminate();
          value?.Advise(subscription.Lifetime, v => myValue.Value = v);
        }
      }

      public T Value => myValue.Value;

      public void Advise(Lifetime lifetime, Action<T> handler) => myValue.Advise(lifetime, handler);
    }
  }
}
