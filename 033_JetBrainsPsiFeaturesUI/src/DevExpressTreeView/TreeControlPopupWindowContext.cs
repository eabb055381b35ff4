/*
 * Connects a popup to a DevExpress TreeList. While the lifetime lasts, tree events are turned into
 * the base context's notifications, and CreateLayouter docks the popup against a tree row. Each
 * handled event first fires FireAnyOtherAction and then a specific signal: focus and selection
 * changes map to selection, horizontal and vertical scrolling map to scroll, and losing focus maps
 * to deactivation. The layouter anchors to the node given at construction; otherwise it uses the
 * focused node or the first node, and if there is neither, the whole tree window.
 */
using System;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
	public class TreeControlPopupWindowContext : PopupWindowContext
	{
		private readonly TreeList myTreeControl;
		private readonly TreeListNode myTreeListNode;
		private readonly IWindowsHookManager myWindowsHookManager;

		/// <summary>
		/// The chained constructor subscribes the events first, then the node is stored.
		/// </summary>
		public TreeControlPopupWindowContext(Lifetime lifetime, TreeList treeControl, TreeListNode treeListNode, IActionManager actionManager, IWindowsHookManager windowsHookManager) :
			this(lifetime, treeControl, actionManager, windowsHookManager)
		{
			myTreeListNode = treeListNode;
		}

		public TreeControlPopupWindowContext(Lifetime lifetime, TreeList treeControl, IActionManager actionManager, IWindowsHookManager windowsHookManager) :
			base(lifetime, actionManager)
		{
			myTreeControl = treeControl;
			myWindowsHookManager = windowsHookManager;

			// Each bracket subscribes now and unsubscribes when the lifetime ends, so the handlers
			// do not outlive the context.
			myLifetime.AddBracket(
				() => { myTreeControl.LostFocus += _Tree_OnLostFocus; },
				() => { myTreeControl.LostFocus -= _Tree_OnLostFocus; });

			myLifetime.AddBracket(
				() => { myTreeControl.TopVisibleNodeIndexChanged += _Tree_OnTopVisibleNodeIndexChanged; },
				() => { myTreeControl.TopVisibleNodeIndexChanged -= _Tree_OnTopVisibleNodeIndexChanged; });

			myLifetime.AddBracket(
				() => { myTreeControl.LeftCoordChanged += _Tree_OnLeftCoordChanged; },
				() => { myTreeControl.LeftCoordChanged -= _Tree_OnLeftCoordChanged; });

			myLifetime.AddBracket(
				() => { myTreeControl.FocusedNodeChanged += _Tree_OnFocusedNodeChanged; },
				() => { myTreeControl.FocusedNodeChanged -= _Tree_OnFocusedNodeChanged; });

			myLifetime.AddBracket(
				() => { myTreeControl.SelectionChanged += _Tree_OnSelectionChanged; },
				() => { myTreeControl.SelectionChanged -= _Tree_OnSelectionChanged; });
		}

		/// <summary>
		/// A focused-node change is reported as a selection change as well.
		/// </summary>
		private void _Tree_OnFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
		{
			FireAnyOtherAction();
			FireSelectionChanged();
		}

		private void _Tree_OnLeftCoordChanged(object sender, EventArgs e)
		{
			FireAnyOtherAction();
			FireScroll();
		}

		private void _Tree_OnLostFocus(object sender, EventArgs e)
		{
			FireAnyOtherAction();
			FireDeactivated();
		}

		private void _Tree_OnSelectionChanged(object sender, EventArgs e)
		{
			FireAnyOtherAction();
			FireSelectionChanged();
		}

		private void _Tree_OnTopVisibleNodeIndexChanged(object sender, EventArgs e)
		{
			FireAnyOtherAction();
			FireScroll();
		}

		public override IPopupLayouter CreateLayouter(Lifetime lifetime)
		{
			// Without a fixed node, the anchor is chosen when the layouter is created: the focused
			// node, else the first node, else the tree's window for an empty tree.
			if (myTreeListNode == null)
			{
				TreeListNode node = myTreeControl.FocusedNode ?? myTreeControl.Nodes.FirstNode;
				// The static anchor stays on the node chosen here, not on later focus changes, and
				// ClientToScreen converts it to screen coordinates.
				return node != null ?
				       new DockingLayouter(lifetime, TreeControlNodeAnchoringRect.CreateFromNodeStatic(lifetime, myTreeControl, node).ClientToScreen(lifetime, myWindowsHookManager), TreeControlNodeAnchoringRect.DefaultAnchoringDispositions, 0, true) :
				       new DockingLayouter(lifetime, new WindowAnchoringRect(lifetime, myTreeControl, myWindowsHookManager), TreeControlNodeAnchoringRect.DefaultAnchoringDispositions, 0, true);
			}
			return new DockingLayouter(lifetime, TreeControlNodeAnchoringRect.CreateFromNodeStatic(lifetime, myTreeControl, myTreeListNode).ClientToScreen(lifetime, myWindowsHookManager), TreeControlNodeAnchoringRect.DefaultAnchoringDispositions, 0, true);
		}
	}
}
