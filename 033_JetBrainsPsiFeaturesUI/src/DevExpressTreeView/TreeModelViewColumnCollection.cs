using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// The columns of a <see cref="TreeModelView"/>; every column it makes is a <see cref="TreeModelViewColumn"/>.
  /// </summary>
  public class TreeModelViewColumnCollection : TreeListColumnCollection
  {
    public TreeModelViewColumnCollection(TreeList treeList) : base(treeList)
    {
    }

    protected override TreeListColumn CreateColumn()
    {
      return new TreeModelViewColumn();
    }
  }
}
