// Stand-in for the maker's utility library (JetBrains.Util.HashEx): combining hash codes, and hashes of strings and
// arrays that do not change from run to run.
using System;

namespace JetBrains.Util
{
  public static class HashEx
  {
    public static int AddHash(this int hash, int value) => unchecked(hash * 397 ^ value);

    public static long AddHash(this long hash, long value) => unchecked(hash * 1099511628211L ^ value);

    /// <summary>A hash of the characters that is the same in every process; 0 for null.</summary>
    public static int ComputeStringHash(this string value)
    {
      if (value == null) return 0;
      unchecked
      {
        var hash = (int) 2166136261;
        foreach (var c in value)
          hash = (hash ^ c) * 16777619;
        return hash;
      }
    }

    /// <summary>0 for a null array.</summary>
    public static int GetArrayHash(this byte[] array)
    {
      if (array == null) return 0;
      var hash = array.Length;
      foreach (var b in array)
        hash = hash.AddHash(b);
      return hash;
    }

    public static int GetArrayHash<T>(T[] array, Func<T, int> getHash)
    {
      if (array == null) return 0;
      var hash = array.Length;
      foreach (var item in array)
        hash = hash.AddHash(getHash(item));
      return hash;
    }
  }
}
