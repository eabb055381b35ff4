// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.SortedLookupItemsList): sorts a lookup's items:
// items placed at the top first, then by relevance (the given order) or alphabetically by display name.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.Application.Threading;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public class SortedLookupItemsList
  {
    private readonly List<ILookupItem> myItems;

    public SortedLookupItemsList(IEnumerable<ILookupItem> items)
    {
      myItems = items.ToList();
    }

    public IEnumerable<ILookupItem> GetSortedItems(SeldomInterruptChecker checker, LookupListSorting sorting)
    {
      var top = myItems.OrderBy(item => LookupItemUtil.IsPlacedTop(item) ? 0 : 1);
      return sorting == LookupListSorting.Alphabetically
        ? top.ThenBy(item => item.DisplayName.ToString(), StringComparer.OrdinalIgnoreCase).ToList()
        : top.ToList();
    }
  }
}
