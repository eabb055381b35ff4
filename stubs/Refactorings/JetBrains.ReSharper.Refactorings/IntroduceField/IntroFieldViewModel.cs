// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.IntroduceField.IntroFieldViewModel): the
// automation of the introduce-field page. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.IntroduceField
{
  public class IntroFieldViewModel : AAutomation
  {
    public IntroFieldViewModel(object model, object introFieldWindowPage, IRefactoringWorkflow workflow, PsiLanguageType language)
    {
      Model = model;
      IntroFieldWindowPage = introFieldWindowPage;
      Workflow = workflow;
      Language = language;
    }

    public object Model { get; }
    public object IntroFieldWindowPage { get; }
    public IRefactoringWorkflow Workflow { get; }
    public PsiLanguageType Language { get; }
  }
}
