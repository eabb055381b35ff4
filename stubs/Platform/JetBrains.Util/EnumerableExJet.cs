// Stand-in for the maker's utility library (JetBrains.Util.EnumerableExJet): a sequence as the library's hash set.
// Called by its class name (not as an extension): the framework's Enumerable.ToHashSet has the same name.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public static class EnumerableExJet
  {
    public static JetHashSet<T> ToHashSet<T>(IEnumerable<T> source)
    {
      var set = new JetHashSet<T>();
      foreach (var item in source) set.Add(item);
      return set;
    }
  }
}
