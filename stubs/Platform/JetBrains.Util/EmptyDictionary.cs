// Stand-in for the maker's utility library (JetBrains.Util.EmptyDictionary): a shared empty read-only dictionary.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JetBrains.Util
{
  public static class EmptyDictionary<TKey, TValue>
  {
    public static readonly IDictionary<TKey, TValue> Instance = new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());
  }
}
