// Stand-in for the maker's utility library (JetBrains.Util.LocalList): a list gathered in a method and handed
// out as an array. A value: a copy keeps its items when the original is cleared and filled again.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public struct LocalList<T>
  {
    private List<T> myItems;

    public int Count => myItems?.Count ?? 0;
    public T this[int index] => myItems[index];
    public void Add(T item) => (myItems ?? (myItems = new List<T>())).Add(item);
    public void AddRange(IEnumerable<T> items) => (myItems ?? (myItems = new List<T>())).AddRange(items);
    public bool Contains(T item) => myItems != null && myItems.Contains(item);
    public void Clear() => myItems = null;
    public T[] ToArray() => myItems?.ToArray() ?? new T[0];
  }
}
