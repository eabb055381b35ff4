// Stand-in for the maker's utility library (JetBrains.Util.LocalList): a list gathered in a method and handed
// out as an array. A value: a copy keeps its items when the original is cleared and filled again.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  public struct LocalList<T> : IEnumerable<T>
  {
    private List<T> myItems;

    public int Count => myItems?.Count ?? 0;
    public T this[int index] => myItems[index];
    public void Add(T item) => (myItems ?? (myItems = new List<T>())).Add(item);
    public void AddRange(IEnumerable<T> items) => (myItems ?? (myItems = new List<T>())).AddRange(items);
    public bool Contains(T item) => myItems != null && myItems.Contains(item);
    public void Clear() => myItems = null;
    public T[] ToArray() => myItems?.ToArray() ?? new T[0];

    /// <summary>The gathered items as a list of their own.</summary>
    public IList<T> ResultingList() => myItems?.ToList() ?? new List<T>();

    public bool Any() => Count > 0;

    public List<T>.Enumerator GetEnumerator() => (myItems ?? new List<T>()).GetEnumerator();
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
