// Stand-in for the maker's data-flow library (JetBrains.DataFlow collection-event views: View, Advise_Add, SelectMany): handlers
// for the items of an observable collection, and the union of the collections of its items. Working.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class CollectionEventsViewEx
  {
    /// <summary>
    /// Calls add for each item there and each item added, remove for each item removed and, when the lifetime ends,
    /// for each item still there.
    /// </summary>
    public static void View<T>(this IReadonlyCollectionEvents<T> collection, Lifetime lifetime, Action<T> add, Action<T> remove) =>
      collection.AddRemove.Advise(lifetime, e =>
      {
        if (e.IsAdding) add(e.Value);
        else remove(e.Value);
      });

    /// <summary>Calls the handler for each add, the items already there first.</summary>
    public static void Advise_Add<T>(this ISignal<AddRemoveEventArgs<T>> addRemove, Lifetime lifetime, Action<AddRemoveEventArgs<T>> handler) =>
      addRemove.Advise(lifetime, e =>
      {
        if (e.IsAdding) handler(e);
      });

    /// <summary>The items of the collections of the source's items, while the lifetime lives.</summary>
    public static IListEvents<TResult> SelectMany<T, TResult>(this IReadonlyCollectionEvents<T> source, Lifetime lifetime,
      Func<T, IReadonlyCollectionEvents<TResult>> selector)
    {
      var result = new ListEvents<TResult>(lifetime, "SelectMany");
      var itemLifetimes = new Dictionary<T, LifetimeDefinition>();
      source.View(lifetime, item =>
      {
        var itemLifetime = lifetime.CreateNested();
        lock (itemLifetimes) itemLifetimes[item] = itemLifetime;
        selector(item).View(itemLifetime.Lifetime, inner => result.Add(inner), inner => result.Remove(inner));
      }, item =>
      {
        LifetimeDefinition itemLifetime;
        lock (itemLifetimes)
        {
          if (!itemLifetimes.TryGetValue(item, out itemLifetime)) return;
          itemLifetimes.Remove(item);
        }
        itemLifetime.Terminate();
      });
      return result;
    }
  }
}
