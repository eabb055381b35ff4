// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): one way of grouping
// history items: its group providers, outermost first.
using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.Tree;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public class LocalHistoryGrouping
  {
    public IList<IGroupProvider<ILocalHistoryItem>> Groups { get; } = new List<IGroupProvider<ILocalHistoryItem>>();
  }
}
