// Stand-in for the maker's utility library (EnumerableExJet.ToHashSet): a sequence's items as a JetHashSet.
// It is declared in the namespace JetBrains, which encloses every file of the code, so that `x.ToHashSet()` binds
// to it before System.Linq's Enumerable.ToHashSet (net48 has one; the code was written where it had none).
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains
{
  public static class EnumerableExJet
  {
    public static JetHashSet<T> ToHashSet<T>(this IEnumerable<T> source) => new JetHashSet<T>(source);
  }
}
