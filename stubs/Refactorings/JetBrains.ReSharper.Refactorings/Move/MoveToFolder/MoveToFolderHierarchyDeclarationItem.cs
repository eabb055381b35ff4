// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.Move.MoveToFolder.MoveToFolderHierarchyDeclarationItem): a type declaration in the
// tree of a move to another folder, with a pointer to its syntax node. Plain.
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Refactorings.Move.MoveToFolder
{
  public class MoveToFolderHierarchyDeclarationItem : MoveToFolderHierarchyItem
  {
    public MoveToFolderHierarchyDeclarationItem(string name, ITreeNodePointer<ITreeNode> pointer) : base(name)
    {
      Pointer = pointer;
    }

    public ITreeNodePointer<ITreeNode> Pointer { get; }
  }
}
