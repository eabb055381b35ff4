// Stand-in for the maker's data-flow library (JetBrains.DataFlow.IViewable, ViewableCollection, View): a set of values
// that can be watched. Plain: a viewer is told of each value there is and of each one added, and, when a value is
// removed or the viewer's lifetime ends, of each one that leaves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public interface IViewable<out T> : IEnumerable<T>
  {
  }

  /// <summary>A collection whose viewers are told of the values added and removed.</summary>
  public class ViewableCollection<T> : IViewable<T>
  {
    private readonly List<T> myItems = new List<T>();
    private readonly List<KeyValuePair<Action<T>, Action<T>>> myViewers = new List<KeyValuePair<Action<T>, Action<T>>>();

    public ViewableCollection()
    {
    }

    /// <summary>A collection for the lifetime (kept as long as its owner keeps it, here).</summary>
    public ViewableCollection(Lifetime lifetime)
    {
    }

    public void Add(T item)
    {
      myItems.Add(item);
      foreach (var viewer in myViewers.ToList()) viewer.Key(item);
    }

    public bool Remove(T item)
    {
      if (!myItems.Remove(item)) return false;
      foreach (var viewer in myViewers.ToList()) viewer.Value(item);
      return true;
    }

    internal void View(Lifetime lifetime, Action<T> entered, Action<T> leaving)
    {
      var viewer = new KeyValuePair<Action<T>, Action<T>>(entered, leaving);
      myViewers.Add(viewer);
      foreach (var item in myItems.ToList()) entered(item);
      lifetime.OnTermination(() =>
      {
        myViewers.Remove(viewer);
        foreach (var item in myItems.ToList()) leaving(item);
      });
    }

    public IEnumerator<T> GetEnumerator() => myItems.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public static class ViewableEx
  {
    /// <summary>Tells <paramref name="entered"/> of each value there is (and, for a <see cref="ViewableCollection{T}"/>,
    /// of each one added while the lifetime lasts), and <paramref name="leaving"/> of each that leaves.</summary>
    public static void View<T>(this IViewable<T> viewable, Lifetime lifetime, Action<T> entered, Action<T> leaving)
    {
      if (viewable is ViewableCollection<T> collection)
      {
        collection.View(lifetime, entered, leaving);
        return;
      }
      var items = viewable.ToList();
      foreach (var item in items) entered(item);
      lifetime.OnTermination(() => { foreach (var item in items) leaving(item); });
    }
  }
}
