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

namespace DevExpress.XtraTreeList.Painter
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
