// Stand-in for the yFiles selection models (yWorks.yFiles.UI.Model: Selection, SelectionAdapter, the graph control's
// selection): the selected items, which kinds they are, and events when one is selected or deselected.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using yWorks.Canvas.Model;

namespace yWorks.yFiles.UI.Model
{
  /// <summary>Items of one kind, as a sequence that can also be had as a list.</summary>
  public class ItemCollection<T> : IEnumerable<T>
  {
    private readonly List<T> myItems;

    public ItemCollection(IEnumerable<T> items) { myItems = items.ToList(); }

    public List<T> AsList() => myItems.ToList();
    public IEnumerator<T> GetEnumerator() => myItems.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>A set of selected items, in the order they were selected.</summary>
  public abstract class Selection : IEnumerable<IModelItem>
  {
    private readonly List<IModelItem> myItems = new List<IModelItem>();

    public event EventHandler<YItemEventArgs<IModelItem>> ItemSelected;
    public event EventHandler<YItemEventArgs<IModelItem>> ItemDeselected;

    public ItemCollection<INode> SelectedNodes => new ItemCollection<INode>(myItems.OfType<INode>());

    public bool IsSelected(IModelItem item) => myItems.Contains(item);

    public void SetSelected(IModelItem item, bool selected)
    {
      if (item == null || selected == IsSelected(item)) return;
      if (selected)
      {
        myItems.Add(item);
        ItemSelected?.Invoke(this, new YItemEventArgs<IModelItem>(item));
      }
      else
      {
        myItems.Remove(item);
        ItemDeselected?.Invoke(this, new YItemEventArgs<IModelItem>(item));
      }
    }

    public void Clear()
    {
      foreach (var item in myItems.ToList()) SetSelected(item, false);
    }

    public IEnumerator<IModelItem> GetEnumerator() => myItems.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class SelectionAdapter : Selection
  {
  }

  /// <summary>The selection of a graph control.</summary>
  public class GraphSelection : Selection
  {
  }
}
