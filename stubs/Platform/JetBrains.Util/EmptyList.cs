// Stand-in for the maker's utility library (JetBrains.Util.EmptyList): a shared empty read-only list.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public static class EmptyList<T>
  {
    public static readonly IList<T> InstanceList = new T[0];
    public static readonly IReadOnlyList<T> Instance = new T[0];
    public static IEnumerable<T> Enumerable => Instance;
  }
}
