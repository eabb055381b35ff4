// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.Rename.WorkflowPages.Impl.TextualChangesViewModel): the automation of the page that
// lists a rename's textual occurrences: whether to change them, and which. Plain: it keeps what it is given.
using System.Collections.Generic;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Refactorings.Rename.WorkflowPages.Impl
{
  public class TextualChangesViewModel : AAutomation
  {
    public TextualChangesViewModel(ISolution solution, List<TextOccurrenceRenameMarker> actualOccurrences)
    {
      Solution = solution;
      ActualOccurrences = actualOccurrences;
    }

    public ISolution Solution { get; }
    public List<TextOccurrenceRenameMarker> ActualOccurrences { get; }

    public IProperty<bool> ChangeTextOccurrences { get; } = new Property<bool>("ChangeTextOccurrences", false);
  }
}
