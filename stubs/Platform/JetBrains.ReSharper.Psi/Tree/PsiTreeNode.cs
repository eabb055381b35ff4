// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree syntax nodes). Plain: a node of a tree the host builds, with its text range and children; a declaration node registers itself with its declared element.
using System.Collections.Generic;
using System.Linq;
using JetBrains.DocumentModel;

namespace JetBrains.ReSharper.Psi.Tree
{
  public class PsiTreeNode : ITreeNode
  {
    private IPsiServices myServices;

    public PsiTreeNode(int startOffset, int endOffset)
    {
      Range = new TreeTextRange(new TreeOffset(startOffset), new TreeOffset(endOffset));
    }

    /// <summary>A node of the code model's tree with no text of its own.</summary>
    public PsiTreeNode(IPsiServices services)
    {
      myServices = services;
    }

    public TreeTextRange Range { get; }

    public List<ITreeNode> ChildNodes { get; } = new List<ITreeNode>();

    /// <summary>The node this one was added to, or null.</summary>
    public ITreeNode Parent { get; private set; }

    public IPsiServices GetPsiServices() => myServices ?? Parent?.GetPsiServices();

    public TreeTextRange GetTreeTextRange() => Range;

    public IEnumerable<ITreeNode> Children() => ChildNodes.ToList();

    public ITreeNode FirstChild => ChildNodes.FirstOrDefault();

    /// <summary>The host gives a node no text of its own.</summary>
    public string GetText() => "";

    public bool IsValid() => true;

    public T Add<T>(T child) where T : ITreeNode
    {
      if (child is PsiTreeNode node) node.Parent = this;
      ChildNodes.Add(child);
      return child;
    }

    public void SetPsiServices(IPsiServices services) => myServices = services;
  }
}
