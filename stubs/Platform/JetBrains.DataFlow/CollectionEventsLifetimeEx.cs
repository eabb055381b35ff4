// Stand-in for the maker's data-flow library (JetBrains.DataFlow collection extensions): an item added for a
// lifetime, and visiting the items of a collection.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class CollectionEventsLifetimeEx
  {
    /// <summary>Adds the item until the lifetime ends.</summary>
    public static void Add<T>(this ICollectionEvents<T> collection, Lifetime lifetime, T item) =>
      lifetime.Bracket(() => collection.Add(item), () => collection.Remove(item));

    /// <summary>Calls the handler for each item there and each item added, with a lifetime that ends when the item is
    /// removed or the given lifetime ends.</summary>
    public static void View<T>(this IReadonlyCollectionEvents<T> collection, Lifetime lifetime, Action<Lifetime, T> handler) =>
      collection.ForEachItem(lifetime, handler);

    /// <summary>Calls the handler for each item there and each item added, with a lifetime that ends when the item is
    /// removed or the given lifetime ends, on the thread that changes the collection.</summary>
    public static void ForEachItemFreeThreaded<T>(this ICollectionEvents<T> collection, Lifetime lifetime, Action<Lifetime, T> handler)
    {
      if (collection is CollectionEvents<T> collectionEvents)
        collectionEvents.ForEachItemFreeThreaded(lifetime, handler);
      else
        collection.ForEachItem(lifetime, handler);
    }
  }
}
