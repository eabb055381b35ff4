/*
 * Data-context keys for the tree model view and its nodes, each identified by a name string. The
 * two node keys are marked obsolete in favour of TREE_MODEL_NODE and TREE_MODEL_NODES.
 */
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Controls.TreeView;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public static class TreeModelBrowserX
  {
    [System.Obsolete("WinForms-only, not in use on modern trees. Use TREE_MODEL_NODE.")]
    public static readonly DataConstant<TreeModelViewNode> TREE_MODEL_VIEW_NODE =
        new DataConstant<TreeModelViewNode>("TreeModelViewNode");
    /// <summary>
    /// This key is read by the export provider to find the view to export.
    /// </summary>
    public static readonly DataConstant<TreeModelView> TREE_MODEL_VIEW = new DataConstant<TreeModelView>("TreeModelView");
    [System.Obsolete("WinForms-only, not in use on modern trees. Use TREE_MODEL_NODES.")]
    public static readonly DataConstant<IList<TreeModelViewNode>> TREE_MODEL_VIEW_NODES =
        new DataConstant<IList<TreeModelViewNode>>("TreeModelViewNodeList");
  }
}
