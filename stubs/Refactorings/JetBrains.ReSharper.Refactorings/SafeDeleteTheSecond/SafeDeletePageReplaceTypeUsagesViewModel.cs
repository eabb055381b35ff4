// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond.SafeDeletePageReplaceTypeUsagesViewModel): the automation of
// the page that asks what a safe delete puts in place of a deleted type's usages. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond
{
  public class SafeDeletePageReplaceTypeUsagesViewModel : AAutomation
  {
    public SafeDeletePageReplaceTypeUsagesViewModel(SafeDeleteReplaceTypeUsagesModel model, IRefactoringWorkflow dataWorkflow)
    {
      Model = model;
      DataWorkflow = dataWorkflow;
    }

    public SafeDeleteReplaceTypeUsagesModel Model { get; }
    public IRefactoringWorkflow DataWorkflow { get; }
  }
}
