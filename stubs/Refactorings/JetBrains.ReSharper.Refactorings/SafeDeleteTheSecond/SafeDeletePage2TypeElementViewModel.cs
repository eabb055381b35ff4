// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond.SafeDeletePage2TypeElementViewModel): the automation of the
// page that asks whether a safe delete removes the derived types of a type too. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond
{
  public class SafeDeletePage2TypeElementViewModel : AAutomation
  {
    public SafeDeletePage2TypeElementViewModel(SafeDeleteInheritorsPageModel model, string dataElementKind, IRefactoringWorkflow dataWorkflow)
    {
      Model = model;
      DataElementKind = dataElementKind;
      DataWorkflow = dataWorkflow;
    }

    public SafeDeleteInheritorsPageModel Model { get; }
    public string DataElementKind { get; }
    public IRefactoringWorkflow DataWorkflow { get; }
  }
}
