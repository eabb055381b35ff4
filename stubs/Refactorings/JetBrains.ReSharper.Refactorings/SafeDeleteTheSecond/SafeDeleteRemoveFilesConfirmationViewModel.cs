// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond.SafeDeleteRemoveFilesConfirmationViewModel): the automation of
// the page that asks whether a safe delete removes the files it empties. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond
{
  public class SafeDeleteRemoveFilesConfirmationViewModel : AAutomation
  {
    public SafeDeleteRemoveFilesConfirmationViewModel(SafeDeleteDeleteFilesModel model, IRefactoringWorkflow workflow)
    {
      Model = model;
      Workflow = workflow;
    }

    public SafeDeleteDeleteFilesModel Model { get; }
    public IRefactoringWorkflow Workflow { get; }
  }
}
