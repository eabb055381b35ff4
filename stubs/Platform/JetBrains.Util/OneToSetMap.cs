// Stand-in for the maker's utility library (JetBrains.Util.OneToSetMap): distinct values under a key; a key without
// values gives an empty set.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class OneToSetMap<TKey, TValue>
  {
    private readonly Dictionary<TKey, HashSet<TValue>> myMap = new Dictionary<TKey, HashSet<TValue>>();

    public bool Add(TKey key, TValue value)
    {
      if (!myMap.TryGetValue(key, out var values)) myMap[key] = values = new HashSet<TValue>();
      return values.Add(value);
    }

    public bool ContainsKey(TKey key) => myMap.ContainsKey(key);

    public ICollection<TValue> GetValuesSafe(TKey key) => myMap.TryGetValue(key, out var values) ? values : (ICollection<TValue>) new TValue[0];

    public ICollection<TValue> this[TKey key] => GetValuesSafe(key);

    public ICollection<TKey> Keys => myMap.Keys;

    public bool Remove(TKey key, TValue value)
    {
      if (!myMap.TryGetValue(key, out var values) || !values.Remove(value)) return false;
      if (values.Count == 0) myMap.Remove(key);
      return true;
    }

    public void Clear() => myMap.Clear();

    public bool ContainsPair(TKey key, TValue value) => myMap.TryGetValue(key, out var values) && values.Contains(value);

    /// <summary>The values under all keys.</summary>
    public IList<TValue> Values
    {
      get
      {
        var result = new List<TValue>();
        foreach (var values in myMap.Values) result.AddRange(values);
        return result;
      }
    }
  }
}
