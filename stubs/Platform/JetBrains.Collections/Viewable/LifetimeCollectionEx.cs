// Stand-in for the maker's collections library (JetBrains.Collections.Viewable lifetime helpers): an item added for as
// long as a lifetime lives; a handler that skips null values. Working.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.Collections.Viewable
{
  public static class LifetimeCollectionEx
  {
    public static void Add<T>(this ICollection<T> collection, Lifetime lifetime, T item) =>
      lifetime.Bracket(() => collection.Add(item), () => collection.Remove(item));

    public static void AdviseNotNull<T>(this ISource<T> source, Lifetime lifetime, Action<T> handler) where T : class =>
      source.Advise(lifetime, value =>
      {
        if (value != null) handler(value);
      });
  }
}
