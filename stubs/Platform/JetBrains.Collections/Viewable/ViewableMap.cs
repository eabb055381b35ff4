// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable maps): a dictionary that
// raises an event for each added, updated and removed entry; View gives each entry a lifetime that ends with it.
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.Collections.Viewable
{
  public enum MapEventKind
  {
    Added,
    Updated,
    Removed
  }

  public readonly struct MapEvent<TK, TV>
  {
    public MapEvent(MapEventKind kind, TK key, TV oldValue, TV newValue)
    {
      Kind = kind;
      Key = key;
      OldValue = oldValue;
      NewValue = newValue;
    }

    public MapEventKind Kind { get; }
    public TK Key { get; }
    public TV OldValue { get; }
    public TV NewValue { get; }

    public override string ToString() => $"{Kind} {Key}: {OldValue} -> {NewValue}";
  }

  public interface IViewableMap<TK, TV> : IDictionary<TK, TV>, ISource<MapEvent<TK, TV>>
  {
  }

  public class ViewableMap<TK, TV> : IViewableMap<TK, TV>
  {
    private readonly Dictionary<TK, TV> myMap = new Dictionary<TK, TV>();
    private readonly Signal<MapEvent<TK, TV>> myChange = new Signal<MapEvent<TK, TV>>();

    /// <summary>Handlers see every present entry as added, then each change.</summary>
    public void Advise(Lifetime lifetime, Action<MapEvent<TK, TV>> handler)
    {
      if (!lifetime.IsAlive) return;
      myChange.Advise(lifetime, handler);
      foreach (var pair in new List<KeyValuePair<TK, TV>>(myMap))
        handler(new MapEvent<TK, TV>(MapEventKind.Added, pair.Key, default(TV), pair.Value));
    }

    public TV this[TK key]
    {
      get => myMap[key];
      set
      {
        if (myMap.TryGetValue(key, out var old))
        {
          if (EqualityComparer<TV>.Default.Equals(old, value)) return;
          myMap[key] = value;
          myChange.Fire(new MapEvent<TK, TV>(MapEventKind.Updated, key, old, value));
          return;
        }
        myMap[key] = value;
        myChange.Fire(new MapEvent<TK, TV>(MapEventKind.Added, key, default(TV), value));
      }
    }

    public void Add(TK key, TV value)
    {
      myMap.Add(key, value);
      myChange.Fire(new MapEvent<TK, TV>(MapEventKind.Added, key, default(TV), value));
    }

    public bool Remove(TK key)
    {
      if (!myMap.TryGetValue(key, out var old)) return false;
      myMap.Remove(key);
      myChange.Fire(new MapEvent<TK, TV>(MapEventKind.Removed, key, old, default(TV)));
      return true;
    }

    public void Clear()
    {
      foreach (var key in new List<TK>(myMap.Keys))
        Remove(key);
    }

    public bool ContainsKey(TK key) => myMap.ContainsKey(key);
    public bool TryGetValue(TK key, out TV value) => myMap.TryGetValue(key, out value);
    public ICollection<TK> Keys => myMap.Keys;
    public ICollection<TV> Values => myMap.Values;
    public int Count => myMap.Count;
    public bool IsReadOnly => false;
    public void Add(KeyValuePair<TK, TV> item) => Add(item.Key, item.Value);
    public bool Contains(KeyValuePair<TK, TV> item) => ((ICollection<KeyValuePair<TK, TV>>) myMap).Contains(item);
    public void CopyTo(KeyValuePair<TK, TV>[] array, int index) => ((ICollection<KeyValuePair<TK, TV>>) myMap).CopyTo(array, index);
    public bool Remove(KeyValuePair<TK, TV> item) => Contains(item) && Remove(item.Key);
    public IEnumerator<KeyValuePair<TK, TV>> GetEnumerator() => myMap.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public static class ViewableMapEx
  {
    /// <summary>Calls the handler for each entry with a lifetime that ends when the entry is removed or
    /// replaced, or <paramref name="lifetime"/> ends.</summary>
    public static void View<TK, TV>(this IViewableMap<TK, TV> map, Lifetime lifetime, Action<Lifetime, TK, TV> handler)
    {
      var entries = new Dictionary<TK, LifetimeDefinition>();
      map.Advise(lifetime, e =>
      {
        if (entries.TryGetValue(e.Key, out var old))
        {
          entries.Remove(e.Key);
          old.Terminate();
        }
        if (e.Kind == MapEventKind.Removed) return;
        var definition = new LifetimeDefinition(lifetime);
        entries[e.Key] = definition;
        handler(definition.Lifetime, e.Key, e.NewValue);
      });
    }
  }
}
