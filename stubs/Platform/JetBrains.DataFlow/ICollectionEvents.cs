// Stand-in for the maker's data-flow library (JetBrains.DataFlow.ICollectionEvents): an observable collection; its
// AddRemove signal is that of IReadonlyCollectionEvents (CollectionEvents.cs).
using System.Collections.Generic;

namespace JetBrains.DataFlow
{
  public interface ICollectionEvents<T> : ICollection<T>, IReadonlyCollectionEvents<T>
  {
    new int Count { get; }
  }
}
