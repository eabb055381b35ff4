// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.IntroduceField.IntroFieldWindow): the
// introduce-field page. Plain: an empty WinForms control that keeps what it is given.
using System.Windows.Forms;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.IntroduceField
{
  public class IntroFieldWindow : UserControl
  {
    public IntroFieldWindow(object model, object page, IRefactoringWorkflow workflow, PsiLanguageType language)
    {
      Model = model;
      Page = page;
      Workflow = workflow;
    }

    public object Model { get; }
    public object Page { get; }
    public IRefactoringWorkflow Workflow { get; }
  }
}
