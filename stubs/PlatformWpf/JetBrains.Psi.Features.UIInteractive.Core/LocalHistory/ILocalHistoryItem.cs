// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): a change kept in the
// history.
using System;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public interface ILocalHistoryItem
  {
    RichText DisplayName { get; }
    DateTime TimeStamp { get; }
    IconId Image { get; }
    ILocalHistoryProvider OriginatingProvider { get; }

    bool IsValid();
  }
}
