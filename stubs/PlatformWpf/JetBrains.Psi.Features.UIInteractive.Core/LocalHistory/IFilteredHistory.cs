// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the history filtered
// by the chosen context, and the signal of its change.
using System.Collections.Generic;
using JetBrains.DataFlow;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public interface IFilteredHistory
  {
    IList<ILocalHistoryItem> FilteredHistory { get; }
    ISignal<IList<ILocalHistoryItem>> FilteredHistoryChanged { get; }
    IProperty<FilterContext> FilterContextProperty { get; }
  }
}
