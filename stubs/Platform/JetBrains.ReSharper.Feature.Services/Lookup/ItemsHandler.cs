// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.ItemsHandler): the handler of a
// lookup's items about to be shown.
using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public delegate void ItemsHandler(object sender, IEnumerable<Pair<ILookupItem, MatchingResult>> items);
}
