using DevExpress.XtraTreeList.Handler;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Input handler of a <see cref="TreeModelView"/>; the view does its own key, mouse and context-menu handling.
  /// </summary>
  public class TreeModelViewHandler : TreeListHandler
  {
    public TreeModelViewHandler(TreeModelView treeModelView) : base(treeModelView)
    {
    }

    public TreeModelView TreeModelView
    {
      get { return (TreeModelView) TreeList; }
    }
  }
}
