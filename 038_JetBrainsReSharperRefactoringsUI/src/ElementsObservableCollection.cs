/*
 * Observable collection that subscribes to PropertyChanged of each element it holds and re-raises
 * those notifications through ItemPropertyChanged, so one handler can watch changes inside all
 * elements. The overridden insert, remove, set and clear paths move the subscription along with
 * the element. Constructor seeding goes through CopyFrom, which writes to Items directly and so
 * raises no collection-changed events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class ElementsObservableCollection<T> : ObservableCollection<T>
    where T : INotifyPropertyChanged
  {
    public ElementsObservableCollection() { }

    public ElementsObservableCollection(IEnumerable<T> collection)
    {
      if (collection == null)
        throw new ArgumentNullException("collection");
      CopyFrom(collection);
    }

    /// <summary>
    /// The base is handed an empty list sized to the input, so it starts empty and CopyFrom does
    /// the copying and subscribing.
    /// </summary>
    public ElementsObservableCollection(ICollection<T> list)
      : base(list != null ? new List<T>(list.Count) : null)
    {
      CopyFrom(list);
    }

    /// <summary>
    /// Adds straight to Items and hooks each item from the constructors to
    /// ElementPropertyChanged.
    /// </summary>
    private void CopyFrom(IEnumerable<T> collection)
    {
      var items = Items;
      if (collection == null || items == null) return;
      foreach (var elem in collection)
      {
        items.Add(elem);
        // Null elements are stored but not subscribed.
        if (elem != null) elem.PropertyChanged += ElementPropertyChanged;
      }
    }

    /// <summary>
    /// Fires when any bindable property in any item in the collection has changed.
    /// The event's sender is the inner item and single argument is PropertyChangedEventArgs (provided by the inner item).
    /// </summary>
    public event PropertyChangedEventHandler ItemPropertyChanged;

    protected override void InsertItem(int index, T item)
    {
      base.InsertItem(index, item);
      item.PropertyChanged += ElementPropertyChanged;
    }

    protected override void RemoveItem(int index)
    {
      Items[index].PropertyChanged -= ElementPropertyChanged;
      base.RemoveItem(index);
    }

    protected override void MoveItem(int oldIndex, int newIndex)
    {
      // Calls the base removal and insertion directly, skipping this class's overrides, so the
      // element stays subscribed throughout; listeners see a remove followed by an add rather than
      // a move.
      var value = base[oldIndex];
      base.RemoveItem(oldIndex);
      base.InsertItem(newIndex, value);
    }

    protected override void ClearItems()
    {
      foreach (var item in Items) item.PropertyChanged -= ElementPropertyChanged;
      base.ClearItems();
    }

    protected override void SetItem(int index, T item)
    {
      var oldItem = Items[index];
      var newItem = item;
      oldItem.PropertyChanged -= ElementPropertyChanged;
      newItem.PropertyChanged += ElementPropertyChanged;
      base.SetItem(index, item);
    }

    private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Copied to a local so a handler detached between the check and the call cannot leave a null
      // delegate to invoke.
      var itemPropertyChanged = ItemPropertyChanged;
      if (itemPropertyChanged != null) itemPropertyChanged(sender, e);
    }
  }
}
