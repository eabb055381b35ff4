// Stand-in for the maker's utility library (JetBrains.Util.Collections.Comparer): a comparer made of a function.
using System;
using System.Collections.Generic;

namespace JetBrains.Util.Collections
{
  public static class Comparer
  {
    public static IComparer<T> Create<T>(Func<T, T, int> compare) => Comparer<T>.Create(new Comparison<T>(compare));
  }
}
