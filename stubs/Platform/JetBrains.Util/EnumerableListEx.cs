// Stand-in for the maker's utility library (JetBrains.Util collection extensions: AsList, AsArray, IndexWhere,
// MaxSafe). Working.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  public static class EnumerableListEx
  {
    /// <summary>The sequence as a list: itself when it is one.</summary>
    public static List<T> AsList<T>(this IEnumerable<T> source) => source as List<T> ?? source.ToList();

    /// <summary>The sequence as an array: itself when it is one.</summary>
    public static T[] AsArray<T>(this IEnumerable<T> source) => source as T[] ?? source.ToArray();

    /// <summary>The index of the first item the predicate accepts, or -1.</summary>
    public static int IndexWhere<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
      var index = 0;
      foreach (var item in source)
      {
        if (predicate(item))
          return index;
        index++;
      }
      return -1;
    }

    /// <summary>The greatest selected value, or the default value for an empty sequence.</summary>
    public static TValue MaxSafe<T, TValue>(this IEnumerable<T> source, Func<T, TValue> selector, TValue defaultValue)
    {
      var values = source.Select(selector).ToList();
      return values.Count == 0 ? defaultValue : values.Max();
    }
  }
}
