// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree): walking and placing syntax nodes: the source file
// and solution of a node, its document range, whether it is white space, the next token. Plain: a node's source file is
// the one whose tree holds it, and its range is its tree range in that file's document; the host gives nodes no text,
// so no node is white space; the next token is the next node of the tree in document order.
using System.Linq;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Psi.Tree
{
  public static class TreeNodeNavigationEx
  {
    public static IPsiSourceFile GetSourceFile(this ITreeNode node)
    {
      var root = node;
      while (root?.Parent != null) root = root.Parent;
      return (node?.GetPsiServices() as PsiServices)?.FindSourceFileOf(root as IFile);
    }

    public static ISolution GetSolution(this ITreeNode node) =>
      node.GetSourceFile()?.GetSolution() ?? (node?.GetPsiServices() as PsiServices)?.Solution;

    public static DocumentRange GetDocumentRange(this ITreeNode node)
    {
      var range = node.GetTreeTextRange();
      return new DocumentRange(node.GetSourceFile()?.Document, new TextRange(range.StartOffset.Offset, range.EndOffset.Offset));
    }

    public static bool IsWhitespaceToken(this ITreeNode node) => false;

    public static ITreeNode GetNextToken(this ITreeNode node)
    {
      if (node.FirstChild != null) return node.FirstChild;
      for (; node?.Parent != null; node = node.Parent)
      {
        var siblings = node.Parent.Children().ToList();
        var index = siblings.IndexOf(node);
        if (index + 1 < siblings.Count) return siblings[index + 1];
      }
      return null;
    }
  }
}
