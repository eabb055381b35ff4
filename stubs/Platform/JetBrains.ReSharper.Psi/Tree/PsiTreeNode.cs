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
}
