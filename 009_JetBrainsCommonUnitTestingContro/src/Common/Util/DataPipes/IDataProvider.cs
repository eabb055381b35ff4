using System;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.DataPipes
{
  /// <summary>
  /// A value that changes over time. A handler advised on it gets the current value first, then every
  /// new value while its lifetime lives.
  /// </summary>
  public interface IDataProvider<T>
  {
    T Value { get; }

    void Advise(Lifetime lifetime, Action<T> handler);
  }

  /// <summary>
  /// A data provider whose value is set through it.
  /// </summary>
  public interface IDataController<T> : IDataProvider<T>
  {
    new T Value { get; set; }
  }

  /// <summary>
  /// A data provider that delivers its values to handlers on its group's queue, not on the thread
  /// that sets them; the values of one group arrive in the order they were set.
  /// </summary>
  public interface IAsyncDataProvider<T> : IDataProvider<T>
  {
  }

  public interface IAsyncDataController<T> : IAsyncDataProvider<T>, IDataController<T>
  {
  }

  /// <summary>
  /// The queue that the async data providers of one group deliver their values on, one at a time.
  /// </summary>
  public interface IAsyncDataControllerGroup
  {
    void Post(Action action);
  }
}
