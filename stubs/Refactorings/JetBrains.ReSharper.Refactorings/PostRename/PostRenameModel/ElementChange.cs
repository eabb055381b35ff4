// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel.ElementChange): an element that a proposed rename
// changes, included or not. Plain: it keeps what it is given.
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel
{
  public class ElementChange
  {
    public ElementChange(IDeclaredElement element, string newName)
    {
      Element = element;
      NewName = newName;
    }

    public IDeclaredElement Element { get; }
    public string NewName { get; }

    public bool Included { get; set; } = true;
  }
}
