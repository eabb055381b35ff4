// Stand-in for the IDE platform's options (JetBrains.Application.UI.Options.OptionsSettingsSmartContext): the settings
// an options page reads and writes, with indexed keys (a set of entries of one key class, each under an index). Plain:
// kept in memory; plain entries go to the settings store it wraps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using JetBrains.Application.Settings;
using JetBrains.Util;

namespace JetBrains.Application.UI.Options
{
  public class OptionsSettingsSmartContext : IContextBoundSettingsStore
  {
    private readonly IContextBoundSettingsStore myStore;
    private readonly Dictionary<Type, SortedDictionary<object, Dictionary<string, object>>> myIndexed =
      new Dictionary<Type, SortedDictionary<object, Dictionary<string, object>>>();

    public OptionsSettingsSmartContext(IContextBoundSettingsStore store)
    {
      myStore = store;
    }

    public SettingsSchema Schema { get; } = new SettingsSchema();

    public TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry) => myStore.GetValue(entry);

    public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value) => myStore.SetValue(entry, value);

    /// <summary>Sets the entry of the indexed key's entry under the index the keys give.</summary>
    public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value, IDictionary<SettingsKey, object> keys)
    {
      var index = keys[new SettingsKey(typeof(TKey))];
      Entries(typeof(TKey))[index][((MemberExpression) entry.Body).Member.Name] = value;
    }

    public void CreateIndexedKey(SettingsIndexedKey key, IDictionary<SettingsKey, object> keys)
    {
      var entries = Entries(key.KeyType);
      var index = keys[key];
      if (!entries.ContainsKey(index)) entries[index] = new Dictionary<string, object>();
    }

    public void DeleteIndexedKey(SettingsIndexedKey key, IDictionary<SettingsKey, object> keys) => Entries(key.KeyType).Remove(keys[key]);

    /// <summary>Each entry of the indexed key: its index and the key class with the entry's values.</summary>
    public IEnumerable<Pair<TIndex, TKey>> EnumIndexedKeys<TIndex, TKey>(IDictionary<SettingsKey, object> keys, ISettingsOptimization optimization)
      where TKey : new()
    {
      foreach (var pair in Entries(typeof(TKey)).ToList())
      {
        var key = new TKey();
        foreach (var value in pair.Value)
          typeof(TKey).GetField(value.Key)?.SetValue(key, value.Value);
        yield return Pair.Of((TIndex) pair.Key, key);
      }
    }

    private SortedDictionary<object, Dictionary<string, object>> Entries(Type keyType)
    {
      if (!myIndexed.TryGetValue(keyType, out var entries))
        myIndexed[keyType] = entries = new SortedDictionary<object, Dictionary<string, object>>();
      return entries;
    }
  }
}
