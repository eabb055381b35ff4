// Stand-in for the IDE platform's tree views (JetBrains.Application.UI.Controls.TreeView.TreeViewController): a tree
// view controller with the platform's defaults, which a subclass overrides. Plain defaults: single selection,
// collapsible roots, no quick search, all nodes visible, top-level nodes expanded.
using System.Collections.Generic;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.Application.UI.Controls.TreeView
{
  public class TreeViewController : ITreeViewController
  {
    public TreeViewController(IUIApplication environment)
    {
      Environment = environment;
    }

    public IUIApplication Environment { get; }

    public virtual bool SupportMultiSelection => false;
    public virtual bool RootNodesCollapsable => true;
    public virtual bool AutoExpandSingleChild => false;
    public virtual bool UpdateColumnWidthsOnNodeCreation => false;
    public virtual bool DragDropSupported => false;
    public virtual bool GuardActions => true;
    public virtual bool QuickSearchSupported => false;
    public virtual bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText) => false;
    public virtual bool VisibilitySupported => false;
    public virtual bool VisibilityState(TreeModelNode modelNode) => true;
    public virtual bool ExpandNodeInitially(TreeModelNode modelNode) => modelNode.Parent == null;
    public virtual IEnumerable<TreeModelNode> GetDefaultNodes(TreeModel model) => null;
  }
}
