// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Rename.RenameInitialViewModel): the
// automation of a rename's first page: its model and its page model. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.Rename
{
  public class RenameInitialViewModel : AAutomation
  {
    public RenameInitialViewModel(RenameInitialControlViewModel viewModel, RenameInitialPage model)
    {
      ViewModel = viewModel;
      Model = model;
    }

    public RenameInitialControlViewModel ViewModel { get; }
    public RenameInitialPage Model { get; }
  }
}
