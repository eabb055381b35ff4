// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.IRefactoringActionHostProvider): the component that runs a
// refactoring started from an action.
using JetBrains.Application.DataContext;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IRefactoringActionHostProvider
  {
    void ExecuteRefactoring(IDataContext context, IRefactoringWorkflow workflow);
  }
}
