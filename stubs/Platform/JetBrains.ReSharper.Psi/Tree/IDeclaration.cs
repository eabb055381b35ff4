// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree.IDeclaration): a syntax node that declares an element.
namespace JetBrains.ReSharper.Psi.Tree
{
  public interface IDeclaration : ITreeNode
  {
    IDeclaredElement DeclaredElement { get; }
  }
}
