// Stand-in for the maker's data-flow library (JetBrains.DataFlow: a list flowed sorted into another; a list bridged
// into another through a function).
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class CollectionFlowEx
  {
    /// <summary>The target holds the source's items in the comparer's order while the lifetime lives.</summary>
    public static void FlowIntoSorted<T>(this ListEvents<T> source, Lifetime lifetime, ListEvents<T> target, IComparer<T> comparer)
    {
      source.AddRemove.Advise(lifetime, args =>
      {
        if (args.IsRemoving) target.Remove(args.Value);
        if (!args.IsAdding) return;
        var index = 0;
        while (index < target.Count && comparer.Compare(target[index], args.Value) <= 0) index++;
        target.Insert(index, args.Value);
      });
    }

    /// <summary>The target holds the image of each item of the source, at the same place, while the lifetime lives.</summary>
    public static ListBridge<TSource, TTarget> BridgeInto<TSource, TTarget>(this ListEvents<TSource> source, Lifetime lifetime,
      ListEvents<TTarget> target, Func<TSource, TTarget> map)
    {
      var bridge = new ListBridge<TSource, TTarget>();
      source.AddRemove.Advise(lifetime, args =>
      {
        if (args.IsAdding)
        {
          var image = map(args.Value);
          bridge.MapSourceToTarget[args.Value] = image;
          bridge.MapTargetToSource[image] = args.Value;
          target.Insert(args.Index < 0 ? target.Count : args.Index, image);
        }
        if (args.IsRemoving && bridge.MapSourceToTarget.TryGetValue(args.Value, out var removed))
        {
          bridge.MapSourceToTarget.Remove(args.Value);
          bridge.MapTargetToSource.Remove(removed);
          target.Remove(removed);
        }
      });
      return bridge;
    }
  }
}
