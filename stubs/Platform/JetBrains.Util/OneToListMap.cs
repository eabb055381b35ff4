// Stand-in for the maker's utility library (JetBrains.Util.OneToListMap): several values under a key; a key
// without values gives an empty list; values are added and removed one by one.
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

    public ValueCollection this[TKey key] => new ValueCollection(myMap.TryGetValue(key, out var values) ? values : new List<TValue>());

    public void AddValue(TKey key, TValue value) => Add(key, value);

    public bool RemoveValue(TKey key, TValue value)
    {
      if (!myMap.TryGetValue(key, out var values) || !values.Remove(value)) return false;
      if (values.Count == 0) myMap.Remove(key);
      return true;
    }

    public bool RemoveKey(TKey key) => myMap.Remove(key);

    /// <summary>A key's values.</summary>
    public class ValueCollection : System.Collections.ObjectModel.Collection<TValue>
    {
      public ValueCollection(IList<TValue> values) : base(values)
      {
      }
    }
  }
}
