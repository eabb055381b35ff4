// Stand-in for the maker's utility library (JetBrains.Util.LocalList): a list gathered in a method and handed
// out as an array.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  public class LocalList<T> : IEnumerable<T>
  {
    private readonly List<T> myItems = new List<T>();

    public int Count => myItems.Count;
    public void Add(T item) => myItems.Add(item);
    public T[] ToArray() => myItems.ToArray();
    public void AddRange(IEnumerable<T> items) => myItems.AddRange(items);

    /// <summary>The gathered items as a list of their own.</summary>
    public IList<T> ResultingList() => myItems.ToList();

    public bool Any() => myItems.Count > 0;

    public List<T>.Enumerator GetEnumerator() => myItems.GetEnumerator();
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => myItems.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => myItems.GetEnumerator();
  }
}
