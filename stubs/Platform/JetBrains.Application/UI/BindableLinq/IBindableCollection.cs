// Stand-in for the IDE platform's bindable collections (JetBrains.Application.UI.BindableLinq.Interfaces): a
// collection that a view binds to, and an indexed, ordered view of one. Plain: a view is a snapshot of the items.
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Application.UI.BindableLinq.Interfaces
{
  public interface IBindableCollection<T> : IEnumerable<T>
  {
    int Count { get; }
  }

  public interface IBindableView<T> : IBindableCollection<T>, IList
  {
    new T this[int index] { get; }
    new int Count { get; }
    int IndexOf(T item);
  }
}
