// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Tree.IMultipleDeclaration, IMultipleDeclarationMember): a declaration of several elements at once ("int a, b;").
namespace JetBrains.ReSharper.Psi.Tree
{
  public interface IMultipleDeclaration : ITreeNode
  {
    TreeNodeCollection<IMultipleDeclarationMember> Declarators { get; }
  }
}
