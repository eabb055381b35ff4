// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the actions
// available on a change (restore, compare, ...).
using System.Collections.Generic;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public interface ILocalHistoryActionManager
  {
    IEnumerable<T> GetAvailableActions<T>(ILocalHistoryItem item) where T : ILocalHistoryAction;
  }
}
