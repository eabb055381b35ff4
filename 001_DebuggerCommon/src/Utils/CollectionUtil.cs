/*
 * Small collection helpers: a lookup of an item by name, and a wrapper that turns one value into a
 * one-element array.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Debugger.Common.Utils
{
  public static class CollectionUtil
  {
    /// <summary>
    /// An ordinal exact match returns immediately. When caseSensitive is false, a current-culture
    /// case-insensitive match is remembered instead, and the last one found is returned if no exact
    /// match appears; otherwise default(T) is returned.
    /// </summary>
    public static T FindByName<T>(
      [NotNull] this IEnumerable<T> items,
      [NotNull] Func<T, string> getName,
      [NotNull] string name,
      bool caseSensitive)
    {
      T caseInsensitivelyMatched = default(T);
      foreach (var item in items)
      {
        var currentName = getName(item);
        if (currentName == name)
          return item;
        if (!caseSensitive && currentName.Equals(name, StringComparison.CurrentCultureIgnoreCase))
          caseInsensitivelyMatched = item;
      }
      return caseInsensitivelyMatched;
    }

    [NotNull, ItemNotNull]
    public static T[] WrapInArray<T>(this T val) => new []{val};
  }
}
