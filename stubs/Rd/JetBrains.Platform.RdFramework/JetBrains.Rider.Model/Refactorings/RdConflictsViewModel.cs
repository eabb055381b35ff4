// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.RdConflictsViewModel): the
// conflicts page: a conflict's description; clicking it goes to the conflict. Plain: it keeps what it is given; its
// properties and signals work once it is bound.
using System;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework.Impl;

namespace JetBrains.Rider.Model.Refactorings
{
  public class RdConflictsViewModel : RdRefactoringPage
  {
    public RdConflictsViewModel(string title, string description, List<RdSignalWithDescriptionViewModel> conflicts) : base(title, description)
    {
      Conflicts = conflicts;
    }

    public List<RdSignalWithDescriptionViewModel> Conflicts { get; }
  }
}
