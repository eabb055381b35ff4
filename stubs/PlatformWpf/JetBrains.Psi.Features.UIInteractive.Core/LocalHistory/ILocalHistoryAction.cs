// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): an action on a
// change.
namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public interface ILocalHistoryAction
  {
    string Name { get; }

    void Execute(ILocalHistoryItem item, ILocalHistoryManager manager);
  }
}
