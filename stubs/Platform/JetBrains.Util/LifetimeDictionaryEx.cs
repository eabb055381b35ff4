// Stand-in for the maker's utility library (lifetime-bound collection extensions): an entry that stays in a
// dictionary while a lifetime lives.
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.Util
{
  public static class LifetimeDictionaryEx
  {
    /// <summary>Adds the entry now and removes it when the lifetime ends.</summary>
    public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Lifetime lifetime, TKey key, TValue value)
    {
      if (!lifetime.IsAlive) return;
      dictionary.Add(key, value);
      lifetime.OnTermination(() => dictionary.Remove(key));
    }
  }
}
