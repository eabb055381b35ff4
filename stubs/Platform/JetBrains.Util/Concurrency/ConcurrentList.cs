// Stand-in for the maker's utility library (JetBrains.Util.Concurrency.ConcurrentList): a list that many threads
// add to; enumeration reads a snapshot.
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Util.Concurrency
{
  public class ConcurrentList<T> : IEnumerable<T>
  {
    private readonly List<T> myItems = new List<T>();

    public void Add(T item)
    {
      lock (myItems) myItems.Add(item);
    }

    public IEnumerator<T> GetEnumerator()
    {
      T[] snapshot;
      lock (myItems) snapshot = myItems.ToArray();
      return ((IEnumerable<T>) snapshot).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
