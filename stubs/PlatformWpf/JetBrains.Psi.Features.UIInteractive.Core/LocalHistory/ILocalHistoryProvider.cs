// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): what records a kind
// of change, and presents it.
namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public interface ILocalHistoryProvider
  {
    ILocalHistoryPresenter Presenter { get; }
  }
}
