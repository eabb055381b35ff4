// Stand-in for the maker's utility library (JetBrains.Util.dataStructures.FrugalLocalList): a small list gathered in
// a method.
using System.Collections.Generic;

namespace JetBrains.Util.dataStructures
{
  public struct FrugalLocalList<T>
  {
    private List<T> myItems;

    public int Count => myItems?.Count ?? 0;
    public T this[int index] => myItems[index];
    public void Add(T item) => (myItems ?? (myItems = new List<T>())).Add(item);
  }
}
