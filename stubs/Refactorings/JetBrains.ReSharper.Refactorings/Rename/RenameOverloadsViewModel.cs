// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Rename.RenameOverloadsViewModel): the
// automation of the page that asks whether a rename renames the overloads too. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.Rename
{
  public class RenameOverloadsViewModel : AAutomation
  {
    public RenameOverloadsViewModel(RenameWorkflow workflow, RenameOverloadsPage model)
    {
      Workflow = workflow;
      Model = model;
    }

    public RenameWorkflow Workflow { get; }
    public RenameOverloadsPage Model { get; }
  }
}
