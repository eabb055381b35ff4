// Stand-in for the maker's utility library (JetBrains.Util binary search extensions): searching sorted lists by a
// comparison with the target, or by a key against a target key.
using System;
using System.Collections.Generic;

namespace JetBrains.Util
{
  /// <summary>Where a target falls in a list sorted by key.</summary>
  public struct BinarySearchResult
  {
    public BinarySearchResult(int lastNotAbove, int firstNotBelow)
    {
      NearestIndexNotAboveTargetOrMinus1 = lastNotAbove;
      NearestIndexNotBelowTargetOrCount = firstNotBelow;
    }

    /// <summary>The last index whose key is not above the target, or -1.</summary>
    public int NearestIndexNotAboveTargetOrMinus1 { get; }

    /// <summary>The last index whose key is not above the target, or 0 when every key is above it.</summary>
    public int NearestIndexNotAboveTargetOrFirst => Math.Max(NearestIndexNotAboveTargetOrMinus1, 0);

    /// <summary>The first index whose key is not below the target, or the count.</summary>
    public int NearestIndexNotBelowTargetOrCount { get; }
  }

  public static class BinarySearchEx
  {
    /// <summary>The list is sorted by <paramref name="getKey"/>.</summary>
    public static BinarySearchResult BinarySearch<T, TKey>(this IList<T> list, TKey target, Func<T, TKey> getKey)
      where TKey : IComparable<TKey>
    {
      // The first index whose key is above the target.
      int low = 0, high = list.Count;
      while (low < high)
      {
        var middle = low + (high - low) / 2;
        if (getKey(list[middle]).CompareTo(target) <= 0) low = middle + 1;
        else high = middle;
      }
      var firstAbove = low;

      // The first index whose key is not below the target.
      low = 0;
      high = firstAbove;
      while (low < high)
      {
        var middle = low + (high - low) / 2;
        if (getKey(list[middle]).CompareTo(target) < 0) low = middle + 1;
        else high = middle;
      }

      return new BinarySearchResult(firstAbove - 1, low);
    }

    /// <summary><paramref name="compare"/> tells how an item compares with the target: negative when it comes before.
    /// Returns the index of an item comparing equal, or the bitwise complement of where the target would go.</summary>
    public static int BinarySearch<T>(this IList<T> list, Func<T, int> compare)
    {
      int low = 0, high = list.Count - 1;
      while (low <= high)
      {
        var middle = low + (high - low) / 2;
        var result = compare(list[middle]);
        if (result == 0) return middle;
        if (result < 0) low = middle + 1;
        else high = middle - 1;
      }
      return ~low;
    }

    /// <summary><paramref name="comparison"/> compares an item with the target, as in the form above.</summary>
    public static int BinarySearch<T>(this IList<T> list, T target, Comparison<T> comparison) =>
      list.BinarySearch(item => comparison(item, target));
  }
}
