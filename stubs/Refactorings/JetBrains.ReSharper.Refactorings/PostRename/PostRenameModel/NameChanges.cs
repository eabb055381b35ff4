// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel.NameChanges):
// the renames proposed for the elements derived from a renamed one; reloading proposes them again. Plain: the proposals
// come from the function given.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JetBrains.ReSharper.Refactorings.PostRename.PostRenameModel
{
  public class NameChanges
  {
    private readonly Func<IEnumerable<NameChange>> myPropose;

    public NameChanges(Func<IEnumerable<NameChange>> propose)
    {
      myPropose = propose;
      Reload();
    }

    public ObservableCollection<NameChange> Changes { get; } = new ObservableCollection<NameChange>();

    public void Reload()
    {
      Changes.Clear();
      foreach (var change in myPropose()) Changes.Add(change);
    }
  }
}
