/*
 * Lets the action manager's data contexts turn a one-element node list into a single node, for
 * both tree view nodes and tree model nodes. The constructor registers two data rules that stay in
 * force for the given lifetime; each reads the list constant and yields its only element.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.DataFlow;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  [ShellComponent]
  internal class TreeModelBrowserRules
  {
    public TreeModelBrowserRules(Lifetime lifetime, IActionManager actionManager)
    {
      // Registered under the given lifetime, so the rule is dropped once that lifetime ends.
      actionManager.DataContexts.RegisterDataRule(lifetime,
                                                  "TreeModelViewNodeFromNodes",
                                                  TreeModelBrowserX.TREE_MODEL_VIEW_NODE,
                                                  dc =>
                                                    {
                                                      IList<TreeModelViewNode> nodes =
                                                        dc.GetData(TreeModelBrowserX.TREE_MODEL_VIEW_NODES);
                                                      // Only a list of exactly one node gives a result; a
                                                      // null list, an empty list or a list of two or more
                                                      // gives null.
                                                      return nodes != null && nodes.Count == 1 ? nodes[0] : null;
                                                    });

      actionManager.DataContexts.RegisterDataRule(lifetime,
                                                  "TreeModelNodeFromNodes",
                                                  TreeModelBrowser.TREE_MODEL_NODE,
                                                  dc =>
                                                    {
                                                      IList<TreeModelNode> nodes =
                                                        dc.GetData<IList<TreeModelNode>>(
                                                          TreeModelBrowser.TREE_MODEL_NODES);
                                                      // Same one-element rule as above, here for the tree
                                                      // model node list.
                                                      return nodes != null && nodes.Count == 1 ? nodes[0] : null;
                                                    });
    }
  }
}
