// Stand-in for the maker's utility library (JetBrains.Util enumerable extensions): null filtering, first-or-null
// of structs, and sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  public static class EnumerableEx
  {
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class => source.Where(item => item != null);

    /// <summary>The sequence as a list: itself when it is one.</summary>
    public static IList<T> AsIList<T>(this IEnumerable<T> source) => source.AsList();

    public static IEnumerable<T?> WhereNotNull<T>(this IEnumerable<T?> source) where T : struct => source.Where(item => item.HasValue);

    public static T? FirstOrNull<T>(this IEnumerable<T> source, Func<T, bool> predicate) where T : struct
    {
      foreach (var item in source)
        if (predicate(item))
          return item;
      return null;
    }

    public static HashSet<T> ToJetHashSet<T>(this IEnumerable<T> source) => new HashSet<T>(source);

    /// <summary>The source itself when it is a set already.</summary>
    public static ISet<T> AsSet<T>(this IEnumerable<T> source) => source as ISet<T> ?? new HashSet<T>(source);

    public static bool HasMoreThan<T>(this IEnumerable<T> source, int count) => source.Skip(count).Any();

    /// <summary>The source without the item.</summary>
    public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item) => source.Where(x => !EqualityComparer<T>.Default.Equals(x, item));
  }
}
