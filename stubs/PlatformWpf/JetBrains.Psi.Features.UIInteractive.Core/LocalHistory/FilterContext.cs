// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): which changes the
// history shows.
namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public enum FilterContext
  {
    None,
    CurrentMember,
    CurrentType,
    CurrentFile,
    CurrentProject
  }
}
