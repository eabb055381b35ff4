// Stand-in for the maker's data-flow library (JetBrains.DataFlow.IViewable<T>): a collection whose items are viewed
// each for as long as it is in it.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public interface IViewable<T> : IEnumerable<T>
  {
    void View(Lifetime lifetime, Action<Lifetime, T> handler);
  }
}
