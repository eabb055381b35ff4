// Stand-in for the maker's utility library (JetBrains.Util.Collections.EnumerableCollection<T>): a sequence with its
// count.
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Util.Collections
{
  public class EnumerableCollection<T> : IEnumerable<T>
  {
    public static readonly EnumerableCollection<T> Empty = new EnumerableCollection<T>(new T[0]);

    private readonly ICollection<T> myItems;

    public EnumerableCollection(ICollection<T> items)
    {
      myItems = items;
    }

      public IEnumerator<T> GetEnumerator() => myItems.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
