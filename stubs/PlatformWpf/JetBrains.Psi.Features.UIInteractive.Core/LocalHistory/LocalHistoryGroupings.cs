// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the ways history
// items can be grouped (by date, ...).
using System.Collections.Generic;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public class LocalHistoryGroupings
  {
    public IList<LocalHistoryGrouping> Groupings { get; } = new List<LocalHistoryGrouping>();
  }
}
