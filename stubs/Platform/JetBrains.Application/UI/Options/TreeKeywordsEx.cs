// Stand-in for the IDE platform's options search (JetBrains.Application.UI.Options: the keywords of a tree of groups
// and items: each group's name, each item's name and descriptions, with the item they find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Application.UI.Options
{
  public static class TreeKeywordsEx
  {
    public static IList<KeyValuePair<string, object>> GetTreeKeywords<TGroup, TItem>(this IEnumerable<TGroup> groups, Func<TGroup, string> groupName,
      Func<TItem, string> itemName, Func<TGroup, IEnumerable<TItem>> children, Func<TItem, IEnumerable<string>> descriptions)
    {
      var keywords = new List<KeyValuePair<string, object>>();
      foreach (var group in groups)
      {
        keywords.Add(new KeyValuePair<string, object>(groupName(group), group));
        foreach (var item in children(group))
        {
          keywords.Add(new KeyValuePair<string, object>(itemName(item), item));
          keywords.AddRange(descriptions(item).Select(text => new KeyValuePair<string, object>(text, item)));
        }
      }
      return keywords;
    }
  }
}
