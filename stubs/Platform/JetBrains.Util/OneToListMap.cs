// Stand-in for the maker's utility library (JetBrains.Util.OneToListMap): several values under a key; a key
// without values gives an empty list.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class OneToListMap<TKey, TValue>
  {
    private readonly Dictionary<TKey, List<TValue>> myMap;

    public OneToListMap() : this(null)
    {
    }

    public OneToListMap(IEqualityComparer<TKey> comparer)
    {
      myMap = new Dictionary<TKey, List<TValue>>(comparer);
    }

    /// <summary>The number of values under all keys.</summary>
    public int Count
    {
      get
      {
        var count = 0;
        foreach (var values in myMap.Values) count += values.Count;
        return count;
      }
    }

    public bool ContainsKey(TKey key) => myMap.ContainsKey(key);

    public IList<TValue> GetValuesSafe(TKey key) => this[key];

    public void Clear() => myMap.Clear();

    public void Add(TKey key, TValue value)
    {
      if (!myMap.TryGetValue(key, out var values)) myMap[key] = values = new List<TValue>();
      values.Add(value);
    }

    public IList<TValue> this[TKey key] => myMap.TryGetValue(key, out var values) ? values : (IList<TValue>) new TValue[0];
  }
}
