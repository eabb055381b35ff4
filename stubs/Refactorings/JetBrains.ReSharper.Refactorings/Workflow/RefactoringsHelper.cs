// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Workflow.RefactoringsHelper): the
// language-specific texts of the refactorings' pages. Plain: the C# texts for every language.
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Refactorings.Workflow
{
  public class RefactoringsHelper
  {
    public static RefactoringsHelper GetHelper(PsiLanguageType language) => new RefactoringsHelper();

    public string GetDeclareStaticText() => "Declare &static";
  }
}
