// Stand-in for DevExpress XtraTreeList's input handler (DevExpress.XtraTreeList.Handler): the object a tree list
// routes its input through; derived handlers change the handling.
namespace DevExpress.XtraTreeList.Handler
{
  public class TreeListHandler
  {
    public TreeListHandler(TreeList treeList) { TreeList = treeList; }
    public TreeList TreeList { get; }
  }
}
