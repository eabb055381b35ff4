// Stand-in for the maker's utility library (JetBrains.Util collection extensions): the enumerable and
// dictionary helpers the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  public static class CollectionUtil
  {
    /// <summary>The items followed by one more.</summary>
    public static IEnumerable<T> Concat<T>(this IEnumerable<T> items, T item)
    {
      foreach (var x in items) yield return x;
      yield return item;
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
      foreach (var item in source)
        action(item);
    }

    public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

    /// <summary>Adds the items and returns the list.</summary>
    public static List<T> AddRangeFluent<T>(this List<T> list, IEnumerable<T> items)
    {
      list.AddRange(items);
      return list;
    }

    public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

    /// <summary>Orders the items by their default comparer.</summary>
    public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> source) => source.OrderBy(item => item);

    public static string Join(this IEnumerable<string> source, string separator) => string.Join(separator, source);

    /// <summary>The value under the key; one made by <paramref name="create"/> is stored first where there is none.</summary>
    public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
    {
      if (!dictionary.TryGetValue(key, out var value))
        dictionary[key] = value = create();
      return value;
    }

    /// <summary>The value under the key; one made from the key by <paramref name="create"/> is stored first where there is none.</summary>
    public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> create)
    {
      if (!dictionary.TryGetValue(key, out var value))
        dictionary[key] = value = create(key);
      return value;
    }

    /// <summary>The items followed by the source.</summary>
    public static IEnumerable<T> Prepend<T>(this IEnumerable<T> source, IEnumerable<T> items) => items.Concat(source);

    /// <summary>The value under the key, or the default one where there is none.</summary>
    public static TValue GetValueSafe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
      dictionary.TryGetValue(key, out var value) ? value : default(TValue);

    /// <summary>The only item, or the default one when there are none or several.</summary>
    public static T SingleItem<T>(this IEnumerable<T> source)
    {
      var items = source.Take(2).ToList();
      return items.Count == 1 ? items[0] : default(T);
    }

    /// <summary>The count and the items: "[2] a, b", or with each item on a line of its own.</summary>
    public static string ToStringWithCount<T>(this ICollection<T> items, bool multiline) =>
      "[" + items.Count + "]" + (multiline ? Environment.NewLine + string.Join(Environment.NewLine, items) : " " + string.Join(", ", items));

    public static string AggregateString<T>(this IEnumerable<T> source, string separator) => string.Join(separator, source);

    /// <summary>A new set of the items; a set keeps its comparer.</summary>
    public static HashSet<T> ToSet<T>(this IEnumerable<T> source) => source is HashSet<T> set ? new HashSet<T>(set, set.Comparer) : new HashSet<T>(source);

    public static void AddItems<T>(this ICollection<T> collection, params T[] items) => collection.AddRange(items);

    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
      foreach (var item in items)
        collection.Add(item);
    }

    /// <summary>Called by the class name (two type arguments), so it is no extension beside the one above.</summary>
    public static void AddRange<T, TItem>(ICollection<T> collection, IEnumerable<TItem> items) where TItem : T
    {
      foreach (var item in items)
        collection.Add(item);
    }

    public static List<TResult> ToList<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) => source.Select(selector).ToList();

    /// <summary>A hash of the items in order, so that equal sequences hash alike.</summary>
    public static int GetHashCode<T>(IEnumerable<T> source)
    {
      var hash = 0;
      if (source == null) return hash;
      foreach (var item in source)
        hash = unchecked(hash * 31 + (item == null ? 0 : item.GetHashCode()));
      return hash;
    }
  
    /// <summary>The value under the key, or the default when there is none.</summary>
    public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
      dictionary.TryGetValue(key, out var value) ? value : default;

    public static IReadOnlyList<T> ToIReadOnlyList<T>(this IEnumerable<T> source) => source as IReadOnlyList<T> ?? source.ToArray();

    public static IEnumerable<TResult> SelectNotNull<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) where TResult : class =>
      source.Select(selector).Where(item => item != null);

    public static IEnumerable<TResult> SelectNotNull<T, TResult>(this IEnumerable<T> source, Func<T, TResult?> selector) where TResult : struct =>
      source.Select(selector).Where(item => item.HasValue).Select(item => item.Value);

    public static T FirstNotNull<T>(this IEnumerable<T> source) where T : class => source.FirstOrDefault(item => item != null);

    public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
      foreach (var item in items.ToList())
        collection.Remove(item);
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

    /// <summary>The first item of each key, in order.</summary>
    public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
    {
      var seen = new HashSet<TKey>();
      foreach (var item in source)
        if (seen.Add(key(item)))
          yield return item;
    }

    public static int IndexOf<T>(this IReadOnlyList<T> list, T item)
    {
      var comparer = EqualityComparer<T>.Default;
      for (var i = 0; i < list.Count; i++)
        if (comparer.Equals(list[i], item))
          return i;
      return -1;
    }

    /// <summary>The item with the least key; default for no items.</summary>
    public static T TakeMin<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key) where TKey : IComparable<TKey>
    {
      var result = default(T);
      var found = false;
      var min = default(TKey);
      foreach (var item in source)
      {
        var current = key(item);
        if (found && current.CompareTo(min) >= 0) continue;
        result = item;
        min = current;
        found = true;
      }
      return result;
    }
}
}
