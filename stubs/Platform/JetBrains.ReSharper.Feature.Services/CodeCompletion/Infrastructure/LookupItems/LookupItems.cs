// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.LookupItems): a batch of items a completion
// source gives, in display order.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems
{
  public class LookupItems
  {
    public LookupItems(IEnumerable<ILookupItem> items)
    {
      ItemsOrderedByDisplay = items.ToList();
    }

    public IList<ILookupItem> ItemsOrderedByDisplay { get; }
  }
}
