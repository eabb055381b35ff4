// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Move.MoveToFolder.MoveToFolderPresenter):
// presents the tree of a move to another folder: an item by its name.
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.ReSharper.Refactorings.Move.MoveToFolder
{
  public class MoveToFolderPresenter : StructuredPresenter<TreeModelNode, IPresentableItem>
  {
    public MoveToFolderPresenter(MoveToFolderWorkflow workflow)
    {
      Present<MoveToFolderHierarchyItem>((item, presentable, node, state) => presentable.RichText = item.Name);
    }
  }
}
