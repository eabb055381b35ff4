// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.PostRename.NameChangesViewModel): the
// automation of the page that renames the elements derived from a renamed one. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel;

namespace JetBrains.ReSharper.Refactorings.PostRename
{
  public class NameChangesViewModel : AAutomation
  {
    public NameChangesViewModel(NameChanges nameChanges)
    {
      NameChanges = nameChanges;
    }

    public NameChanges NameChanges { get; }
  }
}
