// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Move.MoveToFolder): the tree model of a
// move to another folder that its page shows: a node per folder, file and type of the workflow's tree, whose data value
// is the item. Plain.
using System.Linq;
using JetBrains.Application.UI.BindableLinq.Collections;
using JetBrains.Application.UI.BindableLinq.Interfaces;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.ReSharper.Refactorings.Move.MoveToFolder
{
  public class MoveToFolderTreeModel : TreeSimpleModel
  {
    public MoveToFolderTreeModel(MoveToFolderWorkflow workflow)
    {
      RootsUnsorted.AddRange(workflow.Roots.Select(item => new Node(this, null, item)));
    }

    private sealed class Node : TreeModelNodeBase
    {
      public Node(TreeModel model, TreeModelNode parent, MoveToFolderHierarchyItem item) : base(model, parent, item)
      {
        ChildrenUnsorted = new FakeBindableList<TreeModelNode>(item.Children.Select(child => new Node(model, this, child)));
      }

      public override IBindableCollection<TreeModelNode> ChildrenUnsorted { get; }
    }
  }
}
