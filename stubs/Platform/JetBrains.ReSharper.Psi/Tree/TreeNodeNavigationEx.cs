// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree): walking and placing syntax nodes: the source file
// and solution of a node, its document range, whether it is white space, the next token. Plain: the stand-in's nodes
// carry no source file or document, so these are empty; no node is white space; the next token is the node's first
// child.
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Psi.Tree
{
  public static class TreeNodeNavigationEx
  {
    public static IPsiSourceFile GetSourceFile(this ITreeNode node) => null;

    public static ISolution GetSolution(this ITreeNode node) => null;

    public static DocumentRange GetDocumentRange(this ITreeNode node) => default(DocumentRange);

    public static bool IsWhitespaceToken(this ITreeNode node) => false;

    public static ITreeNode GetNextToken(this ITreeNode node) => node.FirstChild;
  }
}
