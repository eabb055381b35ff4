// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel.NameChange): a
// proposed rename of derived elements, on or off. Plain: it keeps what it is given.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel
{
  public class NameChange
  {
    public NameChange(string oldName, string newName, IList<ElementChange> changes)
    {
      OldName = oldName;
      NewName = newName;
      Changes = changes;
    }

    public string OldName { get; }
    public string NewName { get; }
    public IList<ElementChange> Changes { get; }

    public bool IsEnabled { get; set; } = true;
    public bool IsValid => Changes.Count > 0;
  }
}
