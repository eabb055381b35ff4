using System;
using System.Text;
using DevExpress.XtraTreeList.Nodes;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public abstract partial class DevExpressTreeViewHelperBase
  {
    /// <summary>
    /// One line per node, its presentation after the indent, then its children two spaces deeper. With visibleOnly, a
    /// hidden node is left out with its subtree and only expanded nodes show their children. In an async tree, a node
    /// whose children are still to come shows a "..." line for them.
    /// </summary>
    protected static string ParseNode(TreeListNode node, string indent, Func<TreeListNode, string> presentation, bool visibleOnly, bool asyncTree)
    {
      if (visibleOnly && !node.Visible)
        return string.Empty;
      var result = new StringBuilder();
      result.Append(indent).Append(presentation(node)).AppendLine();
      if (visibleOnly && !node.Expanded)
        return result.ToString();
      if (asyncTree && node.HasChildren && node.Nodes.Count == 0)
        result.Append(indent).Append("  ...").AppendLine();
      foreach (TreeListNode child in node.Nodes)
        result.Append(ParseNode(child, indent + "  ", presentation, visibleOnly, asyncTree));
      return result.ToString();
    }
  }
}
