// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree.ITreeNodePointer<T>): a syntax node kept across
// changes of the code; null once it is gone.
namespace JetBrains.ReSharper.Psi.Tree
{
  public interface ITreeNodePointer<out T> where T : ITreeNode
  {
    T GetTreeNode();
  }
}
