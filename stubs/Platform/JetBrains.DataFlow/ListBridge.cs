// Stand-in for the maker's data-flow library (JetBrains.DataFlow.ListBridge): a list kept as the image of another,
// item by item, with the maps between them.
using System.Collections.Generic;

namespace JetBrains.DataFlow
{
  public class ListBridge<TSource, TTarget>
  {
    public Dictionary<TSource, TTarget> MapSourceToTarget { get; } = new Dictionary<TSource, TTarget>();
    public Dictionary<TTarget, TSource> MapTargetToSource { get; } = new Dictionary<TTarget, TSource>();
  }
}
