// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the local history
// manager: whether history is kept, for how long, its settings and the signal of a change. Kept with the WPF stand-
// ins: its items' views are WPF.
using JetBrains.Application.Settings;
using JetBrains.DataFlow;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public interface ILocalHistoryManager
  {
    IProperty<bool> IsLocalHistoryEnabled { get; }
    IProperty<LocalHistoryStorePeriod> StorePeriod { get; }
    IContextBoundSettingsStore SettingsStore { get; }
    ISimpleSignal HistoryChanged { get; }
  }
}
