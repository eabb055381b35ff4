// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IPsiSourceFile): a document or project file as the code
// model knows it, with its file type and syntax trees.
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Psi
{
  public interface IPsiSourceFile
  {
    string Name { get; }
    IPsiModule PsiModule { get; }
    IDocument Document { get; }
    bool IsValid();
    IPsiServices GetPsiServices();

    /// <summary>The tree of the language that holds the range, or null.</summary>
    IFile GetPsiFile(PsiLanguageType language, DocumentRange range);

    ProjectFileType LanguageType { get; }
  }
}
