// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree syntax nodes). Plain: a node of a tree the host builds, with its text range; a declaration node registers itself with its declared element.
using System.Collections.Generic;
using System.Linq;
using JetBrains.DocumentModel;

namespace JetBrains.ReSharper.Psi.Tree
{
  public class PsiTreeNode : ITreeNode
  {
    private readonly List<ITreeNode> myChildren = new List<ITreeNode>();
    private IPsiServices myServices;

    public PsiTreeNode(int startOffset, int endOffset)
    {
      Range = new TreeTextRange(new TreeOffset(startOffset), new TreeOffset(endOffset));
    }

    public TreeTextRange Range { get; }

    public ITreeNode Parent { get; private set; }

    public IPsiServices GetPsiServices() => myServices ?? Parent?.GetPsiServices();

    public TreeTextRange GetTreeTextRange() => Range;

    public IEnumerable<ITreeNode> Children() => myChildren;

    public T Add<T>(T child) where T : PsiTreeNode
    {
      child.Parent = this;
      myChildren.Add(child);
      return child;
    }

    public void SetPsiServices(IPsiServices services) => myServices = services;
  }

  public class PsiDeclaration : PsiTreeNode, IDeclaration
  {
    public PsiDeclaration(IDeclaredElement declaredElement, int startOffset, int endOffset) : base(startOffset, endOffset)
    {
      DeclaredElement = declaredElement;
      (declaredElement as PsiDeclaredElementBase)?.AddDeclaration(this);
    }

    public IDeclaredElement DeclaredElement { get; }
  }

  public class PsiMultipleDeclarationMember : PsiDeclaration, IMultipleDeclarationMember
  {
    public PsiMultipleDeclarationMember(IDeclaredElement declaredElement, int startOffset, int endOffset) : base(declaredElement, startOffset, endOffset)
    {
    }
  }

  public class PsiMultipleDeclaration : PsiTreeNode, IMultipleDeclaration
  {
    public PsiMultipleDeclaration(int startOffset, int endOffset) : base(startOffset, endOffset)
    {
    }

    public TreeNodeCollection<IMultipleDeclarationMember> Declarators =>
      new TreeNodeCollection<IMultipleDeclarationMember>(Children().OfType<IMultipleDeclarationMember>().ToList());
  }

  /// <summary>The tree of a document: its offsets are the document's.</summary>
  public class PsiFile : PsiTreeNode, IFile
  {
    public PsiFile(int length) : base(0, length)
    {
    }

    public TreeTextRange Translate(DocumentRange documentRange) =>
      new TreeTextRange(new TreeOffset(documentRange.TextRange.StartOffset), new TreeOffset(documentRange.TextRange.EndOffset));
  }

  public static class PsiFileEx
  {
    /// <summary>The innermost node whose range holds the range, or null.</summary>
    public static ITreeNode FindNodeAt(this IFile file, TreeTextRange range) => FindNodeAt((ITreeNode) file, range);

    private static ITreeNode FindNodeAt(ITreeNode node, TreeTextRange range)
    {
      var nodeRange = node.GetTreeTextRange();
      if (range.StartOffset.Offset < nodeRange.StartOffset.Offset || range.EndOffset.Offset > nodeRange.EndOffset.Offset)
        return null;
      return node.Children().Select(child => FindNodeAt(child, range)).FirstOrDefault(found => found != null) ?? node;
    }
  }
}
