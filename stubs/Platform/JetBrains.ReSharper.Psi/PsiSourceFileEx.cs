// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IPsiSourceFile): a document as the code model knows it, with its syntax trees.
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Psi
{
  public static class PsiSourceFileEx
  {
    /// <summary>The document's source file, or null when the code model has no tree of it.</summary>
    public static IPsiSourceFile GetPsiSourceFile(this IDocument document, ISolution solution)
    {
      var files = solution.GetPsiServices().Files;
      return files.GetDocumentFile(document, null) == null ? null : new PsiSourceFile(document, files);
    }

    private sealed class PsiSourceFile : IPsiSourceFile
    {
      private readonly Files.IPsiFiles myFiles;

      public PsiSourceFile(IDocument document, Files.IPsiFiles files)
      {
        Document = document;
        myFiles = files;
      }

      public IDocument Document { get; }

      public IFile GetPsiFile(PsiLanguageType language, DocumentRange range) => myFiles.GetDocumentFile(Document, null);
    }
  }
}
