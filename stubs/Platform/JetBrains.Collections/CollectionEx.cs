// Stand-in for the maker's collections library (JetBrains.Collections.CollectionEx): the hash of a collection's
// content, element by element in order (0 for null), as the generated protocol models hash their list fields.
using System.Collections.Generic;

namespace JetBrains.Collections
{
  public static class CollectionEx
  {
    public static int ContentHashCode<T>(this IEnumerable<T> items)
    {
      if (items == null) return 0;
      unchecked
      {
        var hash = 0;
        foreach (var item in items)
          hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
        return hash;
      }
    }
  }
}
