// Stand-in for the maker's data-flow library (JetBrains.DataFlow lifetime-bound list items): an item kept in a list
// for as long as a lifetime lives. Working.
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class LifetimeListEventsEx
  {
    public static void Add<T>(this IListEvents<T> list, Lifetime lifetime, T item) => lifetime.Bracket(() => list.Add(item), () => list.Remove(item));
  }
}
