// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree syntax nodes). Plain: a node of a tree the host builds, with its text range; a declaration node registers itself with its declared element.
using System.Collections.Generic;
using System.Linq;
using JetBrains.DocumentModel;

namespace JetBrains.ReSharper.Psi.Tree
{
  public class PsiMultipleDeclaration : PsiTreeNode, IMultipleDeclaration
  {
    public PsiMultipleDeclaration(int startOffset, int endOffset) : base(startOffset, endOffset)
    {
    }

    public TreeNodeCollection<IMultipleDeclarationMember> Declarators =>
      new TreeNodeCollection<IMultipleDeclarationMember>(Children().OfType<IMultipleDeclarationMember>().ToList());
  }
}
