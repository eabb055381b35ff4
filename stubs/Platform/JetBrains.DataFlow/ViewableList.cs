// Stand-in for the maker's data-flow library (an IViewable<T> over a plain list): plain: the items given when it is
// made, each viewed for the viewer's lifetime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public class ViewableList<T> : IViewable<T>
  {
    private readonly List<T> myItems;

    public ViewableList(IEnumerable<T> items)
    {
      myItems = items.ToList();
    }

    public void View(Lifetime lifetime, Action<Lifetime, T> handler)
    {
      foreach (var item in myItems) handler(lifetime, item);
    }

    public IEnumerator<T> GetEnumerator() => myItems.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
