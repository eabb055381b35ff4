// Stand-in for the maker's utility library (JetBrains.Util.ArrayUtil): array helpers.
using System.Collections.Generic;
using System.Text;

namespace JetBrains.Util
{
  public static class ArrayUtil
  {
    /// <summary>Two hex digits (upper case) per byte.</summary>
    public static string ToHexString(this byte[] bytes)
    {
      var sb = new StringBuilder(bytes.Length * 2);
      foreach (var b in bytes)
        sb.Append(b.ToString("X2"));
      return sb.ToString();
    }

    /// <summary>Sorts the array in place with the comparison.</summary>
    public static void Sort<T>(T[] array, System.Comparison<T> comparison) => System.Array.Sort(array, comparison);

    /// <summary>Whether both arrays are null, or hold equal items in the same order.</summary>
    public static bool Equals<T>(T[] a, T[] b)
    {
      if (ReferenceEquals(a, b)) return true;
      if (a == null || b == null || a.Length != b.Length) return false;
      var comparer = EqualityComparer<T>.Default;
      for (var i = 0; i < a.Length; i++)
        if (!comparer.Equals(a[i], b[i])) return false;
      return true;
    }
  }
}
