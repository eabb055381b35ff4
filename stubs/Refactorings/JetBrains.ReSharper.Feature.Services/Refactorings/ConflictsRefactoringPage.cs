// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.ConflictsRefactoringPage): the page that lists the conflicts a
// refactoring found; going on ignores them. Plain: its model holds each conflict's description.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public class ConflictsRefactoringPage : SingleRefactoringPageWithRdViewModel
  {
    public ConflictsRefactoringPage(IEnumerable<IConflict> conflicts, Lifetime lifetime)
      : base(new RdConflictsViewModel("Conflicts were found",
        "The refactoring has conflicts with the existing code. Look through them, or continue to ignore them.",
        conflicts.Select(conflict => new RdSignalWithDescriptionViewModel(conflict.Severity + ": " + conflict.Description)).ToList()))
    {
      Conflicts = conflicts.ToList();
    }

    public IList<IConflict> Conflicts { get; }

    public RdConflictsViewModel Model => (RdConflictsViewModel) RdModel;
  }
}
