// Stand-in for the IDE platform's bindable collections (JetBrains.Application.UI.BindableLinq.Collections): a plain
// list that serves as a bindable collection, and the snapshot view over items.
using System.Collections;
using System.Collections.Generic;
using JetBrains.Application.UI.BindableLinq.Interfaces;

namespace JetBrains.Application.UI.BindableLinq.Collections
{
  public class FakeBindableList<T> : List<T>, IBindableCollection<T>
  {
    public FakeBindableList() { }
    public FakeBindableList(IEnumerable<T> items) : base(items) { }
  }

  /// <summary>An ordered, read-only view of the items as they were when it was made.</summary>
  public class BindableView<T> : ReadOnlyCollectionBase, IBindableView<T>, IList
  {
    public BindableView(IEnumerable<T> items)
    {
      foreach (var item in items) InnerList.Add(item);
    }

    public T this[int index] => (T) InnerList[index];
    public int IndexOf(T item) => InnerList.IndexOf(item);
    public new IEnumerator<T> GetEnumerator()
    {
      foreach (T item in InnerList) yield return item;
    }

    object IList.this[int index] { get => InnerList[index]; set => throw new System.NotSupportedException(); }
    bool IList.IsReadOnly => true;
    bool IList.IsFixedSize => true;
    int IList.Add(object value) => throw new System.NotSupportedException();
    void IList.Clear() => throw new System.NotSupportedException();
    bool IList.Contains(object value) => InnerList.Contains(value);
    int IList.IndexOf(object value) => InnerList.IndexOf(value);
    void IList.Insert(int index, object value) => throw new System.NotSupportedException();
    void IList.Remove(object value) => throw new System.NotSupportedException();
    void IList.RemoveAt(int index) => throw new System.NotSupportedException();
  }
}
