// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree syntax nodes). Plain: a node of a tree the host builds, with its text range; a declaration node registers itself with its declared element.
using JetBrains.DocumentModel;

namespace JetBrains.ReSharper.Psi.Tree
{
  /// <summary>The tree of a document: its offsets are the document's.</summary>
  public class PsiFile : PsiTreeNode, IFile
  {
    public PsiFile(int length) : base(0, length)
    {
    }

    /// <summary>The tree of a source file of the code model, with no text.</summary>
    public PsiFile(IPsiServices services) : base(services)
    {
    }

    public TreeTextRange Translate(DocumentRange documentRange) =>
      new TreeTextRange(new TreeOffset(documentRange.TextRange.StartOffset), new TreeOffset(documentRange.TextRange.EndOffset));
  }
}
