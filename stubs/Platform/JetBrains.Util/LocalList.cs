// Stand-in for the maker's utility library (JetBrains.Util.LocalList): a list gathered in a method and handed
// out as an array.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class LocalList<T>
  {
    private readonly List<T> myItems = new List<T>();

    public int Count => myItems.Count;
    public void Add(T item) => myItems.Add(item);
    public T[] ToArray() => myItems.ToArray();
  }
}
