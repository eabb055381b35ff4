// Stand-in for the maker's utility library (JetBrains.Util.DelegatingComparer): compares values by a key taken from
// each.
using System;
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class DelegatingComparer<T, TKey> : IComparer<T>
  {
    private readonly Func<T, TKey> myKey;
    private readonly IComparer<TKey> myComparer;

    private DelegatingComparer(Func<T, TKey> key, IComparer<TKey> comparer)
    {
      myKey = key;
      myComparer = comparer;
    }

    public static DelegatingComparer<T, TKey> Create(Func<T, TKey> key, IComparer<TKey> comparer) => new DelegatingComparer<T, TKey>(key, comparer);

    public int Compare(T x, T y) => myComparer.Compare(myKey(x), myKey(y));
  }
}
