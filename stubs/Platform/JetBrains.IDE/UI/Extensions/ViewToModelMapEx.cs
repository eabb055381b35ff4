// Stand-in for the IDE's front-end helpers (JetBrains.IDE.UI.Extensions view-to-model maps of sorted tables): which
// item of the model each row of a table sorted by the given keys shows. Working.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.IDE.UI.Extensions
{
  public static class ViewToModelMapEx
  {
    /// <summary>
    /// Row i of the view shows item result[i] of the items; the keys compare with the comparer of their column, the
    /// first key first. Items that compare equal keep their order.
    /// </summary>
    public static List<int> BuildViewToModelMap<T>(this IList<T> items, IList<JetBrains.Rider.Model.SortKey> keys, IList<IComparer<T>> comparers)
    {
      var indices = Enumerable.Range(0, items.Count).ToList();
      if (keys == null || keys.Count == 0)
        return indices;
      IOrderedEnumerable<int> ordered = null;
      foreach (var key in keys)
      {
        var comparer = comparers[key.Column];
        var byKey = Comparer<int>.Create((a, b) => comparer.Compare(items[a], items[b]));
        if (ordered == null)
          ordered = key.Order == OrderBy.Descending ? indices.OrderByDescending(i => i, byKey) : indices.OrderBy(i => i, byKey);
        else
          ordered = key.Order == OrderBy.Descending ? ordered.ThenByDescending(i => i, byKey) : ordered.ThenBy(i => i, byKey);
      }
      return ordered.ToList();
    }
  }
}
