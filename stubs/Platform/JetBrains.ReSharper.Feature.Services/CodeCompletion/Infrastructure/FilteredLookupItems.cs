// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.FilteredLookupItems): the items that match a
// prefix, each with how it matched, out of all the items of the lookup.
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public class FilteredLookupItems
  {
    private readonly IList<ILookupItem> myAllItems;

    public FilteredLookupItems(string prefix, IList<Pair<ILookupItem, MatchingResult>> items, IList<ILookupItem> allItems)
    {
      Prefix = prefix;
      Items = items;
      myAllItems = allItems;
    }

    public string Prefix { get; }

    public IList<Pair<ILookupItem, MatchingResult>> Items { get; }

    /// <summary>When nothing matches: the item whose name shares the longest start with the prefix, else the first.</summary>
    public ILookupItem GetClosestItem() =>
      myAllItems.OrderByDescending(item => CommonStart(item.DisplayName.ToString(), Prefix)).FirstOrDefault();

    private static int CommonStart(string name, string prefix)
    {
      var length = 0;
      while (length < name.Length && length < prefix.Length && char.ToLowerInvariant(name[length]) == char.ToLowerInvariant(prefix[length]))
        length++;
      return length;
    }
  }
}
