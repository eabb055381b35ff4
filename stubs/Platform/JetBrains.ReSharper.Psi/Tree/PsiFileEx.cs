// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree syntax nodes). Plain: a node of a tree the host builds, with its text range; a declaration node registers itself with its declared element.
using System.Collections.Generic;
using System.Linq;
using JetBrains.DocumentModel;

namespace JetBrains.ReSharper.Psi.Tree
{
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
