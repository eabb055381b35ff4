/*
 * Adapts the base helper's select-by-name and tree-dump routines to nodes whose presentation is
 * their rich text.
 */
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class SolutionWideAnalysisTreeViewHelper : DevExpressTreeViewHelperBase
  {
    public static void SelectNodeByName(TreeList list, string name)
    {
      DevExpressTreeViewHelperBase.SelectNodeByName(list, name, GetNodePresentationForDump);
    }

    public static string DumpNodesRecursive(TreeList view, bool visibleOnly = false, bool asyncTree = false)
    {
      return DevExpressTreeViewHelperBase.DumpNodesRecursive(view, GetNodePresentationForDump, visibleOnly, asyncTree);
    }

    /// <summary>
    /// The cast throws for any node that isn't a DevExpressTreeNode.
    /// </summary>
    private static string GetNodePresentationForDump(TreeListNode node)
    {
      var devExpressTreeNode = (DevExpressTreeNode)node;
      return devExpressTreeNode.RichText.Text;
    }
  }
}
