// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.ChangeSignature.ChangeSignatureWorkflow):
// a change of a signature: the language of the changed member; its pages and the change of the code are the subclass's.
// Plain.
using JetBrains.Application.UI.Components;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.ChangeSignature
{
  public abstract class ChangeSignatureWorkflow : RefactoringWorkflowBase
  {
    protected ChangeSignatureWorkflow(ISolution solution, IUIApplication environment, PsiLanguageType languageType) : base(solution, environment)
    {
      LanguageType = languageType;
    }

    public PsiLanguageType LanguageType { get; }

    public override string Title => "Change Signature";
  }
}
