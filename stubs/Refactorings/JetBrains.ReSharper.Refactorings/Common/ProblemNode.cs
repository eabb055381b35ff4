// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Common.ProblemNode): a place in the code
// that a pulled change affects, and how the pull tool shows it. Plain: it keeps them.
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Refactorings.Common
{
  public class ProblemNode
  {
    public ProblemNode(ITreeNode treeNode)
    {
      TreeNode = treeNode;
    }

    public ITreeNode TreeNode { get; }

    /// <summary>How the node is shown in the pull tool.</summary>
    public ProblemNodePresentation Presentation { get; set; }
  }
}
