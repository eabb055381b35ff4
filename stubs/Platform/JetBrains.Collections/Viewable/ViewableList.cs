// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable.IViewableList, ViewableList):
// a list that raises an event for each item added or removed, at its index. Working.
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Collections.Viewable
{
  public readonly struct ListEvent<T>
  {
    public ListEvent(AddRemove kind, int index, T item)
    {
      Kind = kind;
      Index = index;
      Item = item;
    }

    public AddRemove Kind { get; }
    public int Index { get; }
    public T Item { get; }
  }

  public interface IViewableList<T> : IList<T>
  {
    ISource<ListEvent<T>> Change { get; }
  }

  public class ViewableList<T> : IViewableList<T>
  {
    private readonly List<T> myItems = new List<T>();
    private readonly Signal<ListEvent<T>> myChange = new Signal<ListEvent<T>>();

    public ISource<ListEvent<T>> Change => myChange;

    public T this[int index]
    {
      get => myItems[index];
      // Setting an item fires a remove and then an add at that index, even when the value is
      // equal, unlike the library list, which fires a single update and skips equal values.
      set
      {
        RemoveAt(index);
        Insert(index, value);
      }
    }

    public int Count => myItems.Count;
    public bool IsReadOnly => false;

    public void Add(T item) => Insert(myItems.Count, item);

    public void Insert(int index, T item)
    {
      myItems.Insert(index, item);
      myChange.Fire(new ListEvent<T>(AddRemove.Add, index, item));
    }

    public void RemoveAt(int index)
    {
      var item = myItems[index];
      myItems.RemoveAt(index);
      myChange.Fire(new ListEvent<T>(AddRemove.Remove, index, item));
    }

    public bool Remove(T item)
    {
      var index = myItems.IndexOf(item);
      if (index < 0) return false;
      RemoveAt(index);
      return true;
    }

    public void Clear()
    {
      for (var i = myItems.Count - 1; i >= 0; i--)
        RemoveAt(i);
    }

    public bool Contains(T item) => myItems.Contains(item);
    public int IndexOf(T item) => myItems.IndexOf(item);
    public void CopyTo(T[] array, int arrayIndex) => myItems.CopyTo(array, arrayIndex);
    public IEnumerator<T> GetEnumerator() => myItems.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
