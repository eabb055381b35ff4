// Stand-in for the maker's data-flow library (JetBrains.DataFlow.IViewable): a set of values that can be watched.
// Plain: the values themselves.
using System.Collections.Generic;

namespace JetBrains.DataFlow
{
  public interface IViewable<out T> : IEnumerable<T>
  {
  }
}
