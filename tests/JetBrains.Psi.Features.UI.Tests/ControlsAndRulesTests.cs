/*
 * Tests tree-browser pieces on their own: data rules that turn a node list into a single node, the
 * default look-and-feel setup, a transaction that removes pooled nodes from a checkbox tree, and
 * toggling check boxes with the Space key. The helper types are created by name through reflection
 * on TreeModelBrowserX's assembly. Protected WinForms handlers such as OnKeyDown are also called
 * by reflection, so input is fed without a message loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Lifetimes;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using Xunit;

namespace JetBrains.Psi.Features.UI.Tests
{
  public class ControlsAndRulesTests
  {
    [Fact]
    public void DataRulesGiveTheSingleSelectedNodeOnly()
    {
      var host = new Host().WithFruits();
      // Disposing the definition terminates the lifetime, which ends the registered rules and
      // every context built under it.
      using (var lifetime = new LifetimeDefinition())
      {
        // Only the side effect matters here: constructing the rules with the lifetime and action
        // manager registers them, so the instance is dropped.
        Activator.CreateInstance(typeof(TreeModelBrowserX).Assembly.GetType("JetBrains.Psi.Features.UI.DevExpressTreeView.TreeModelBrowserRules"),
          lifetime.Lifetime, host.ActionManager);
        // Each context supplies only TREE_MODEL_NODES, so TREE_MODEL_NODE can only come from the
        // registered rules.
        IDataContext Context(params TreeModelNode[] nodes) => host.ActionManager.DataContexts.CreateWithDataRules(lifetime.Lifetime,
          DataRules.AddRule<IList<TreeModelNode>>("Test", TreeModelBrowser.TREE_MODEL_NODES, nodes));

        Assert.Same(host.Node("Gala"), Context(host.Node("Gala")).GetData(TreeModelBrowser.TREE_MODEL_NODE));
        // Two selected nodes yield no single node, and neither does an empty list.
        Assert.Null(Context(host.Node("Gala"), host.Node("Pears")).GetData(TreeModelBrowser.TREE_MODEL_NODE));
        Assert.Null(Context().GetData(TreeModelBrowser.TREE_MODEL_NODE));
      }
    }

    [Fact]
    public void LookAndFeelFollowsTheThemes()
    {
      Activator.CreateInstance(typeof(TreeModelBrowserX).Assembly.GetType("JetBrains.Psi.Features.UI.DevExpressLookAndFeelSetup"));
      // The expected style follows the machine's theme state, Flat with themes enabled and Style3D
      // otherwise, so the test passes either way.
      Assert.Equal(DevExpress.Utils.WXPaint.Painter.ThemesEnabled ? LookAndFeelStyle.Flat : LookAndFeelStyle.Style3D, UserLookAndFeel.Default.Style);
    }

    [Fact]
    public void TransactionKeepsFocusOnASurvivingNeighbour()
    {
      using (var tree = new TreeControlWithCheckBoxes(new UIApplication()) { RootNodeVisible = false, Width = 200, Height = 200 })
      {
        tree.CreateControl();
        var parent = tree.AppendNode(null, null);
        var first = (DevExpressTreeNode) tree.AppendNode(null, parent);
        var second = (DevExpressTreeNode) tree.AppendNode(null, parent);
        var third = (DevExpressTreeNode) tree.AppendNode(null, parent);
        first.RichText = "first";
        second.RichText = "second";
        third.RichText = "third";
        parent.Expanded = true;
        // Focus starts on the node that the transaction removes, so focus has to move.
        tree.FocusedNode = second;

        // The pooled node is removed from its level when the transaction ends; focus moves to the next sibling.
        tree.StartTransaction();
        tree.NodePool.Add(second);
        tree.EndTransaction();

        // The removed node is invalidated, not just detached.
        Assert.False(second.IsValid);
        Assert.Same(third, tree.FocusedNode);
        Assert.Equal(new[] { first, third }, parent.Nodes.Cast<TreeListNode>());
        // Root is a hidden node above the top level, and parent is its only child.
        Assert.Same(parent, tree.Root.Children.Single());
        // Once the tree holds nodes, RootNodeVisible can no longer be switched.
        Assert.Throws<InvalidOperationException>(() => tree.RootNodeVisible = true);
      }
    }

    [Fact]
    public void CheckBoxesToggleTheSelectedNodesWithSpace()
    {
      using (var tree = new TreeControlWithCheckBoxes(new UIApplication()) { RootNodeVisible = false, Width = 200, Height = 200 })
      {
        tree.CreateControl();
        tree.OptionsSelection.MultiSelect = true;
        var nodes = Enumerable.Range(0, 3).Select(i => (DevExpressTreeNode) tree.AppendNode(null, null)).ToList();
        var checkedNodes = new HashSet<DevExpressTreeNode> { nodes[0] };
        // Only nodes[0] starts checked, and nodes[2] reports no check box at all.
        tree.OnGetTreeNodeCheckState += (DevExpressTreeNode node, out CheckState state, out bool hasCheckBox) =>
        {
          state = checkedNodes.Contains(node) ? CheckState.Checked : CheckState.Unchecked;
          hasCheckBox = node != nodes[2];
        };
        // The handler flips membership for each toggled node, so a toggle acts as a check or
        // uncheck per node.
        tree.OnToggleTreeNodeCheckState += toggled =>
        {
          foreach (var node in toggled)
            if (!checkedNodes.Remove(node)) checkedNodes.Add(node);
        };
        // All three nodes are selected. Space toggles nodes[0] off and nodes[1] on, and skips
        // nodes[2], which has no box, leaving exactly { nodes[1] }.
        tree.Selection.Add(nodes);
        var keys = new KeyEventArgs(Keys.Space);
        typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
          .Invoke(tree, new object[] { keys });

        // The key is marked handled, so the control does not process it further.
        Assert.True(keys.Handled);
        Assert.Equal(new[] { nodes[1] }, checkedNodes);
      }
    }
  }
}
