/*
 * Popup window context bound to a TreeModelView that turns tree events into the base class's
 * notifications and places the popup next to a tree node. Each event subscription is made through
 * a lifetime bracket, so it is removed when the lifetime ends. Lost focus and disposal both count
 * as deactivation, focus and selection changes as a selection change, and horizontal and vertical
 * scrolling as a scroll. Every handler first raises FireAnyOtherAction. CreateLayouter anchors to
 * a fixed node if one was given, otherwise to the node that is focused when it is called.
 */
using System.Windows.Forms;
using JetBrains.Application.Icons;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.UI;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    public class TreeModelViewWindowContext : PopupWindowContext
    {
        private readonly TreeModelView myTreeControl;
        private readonly TreeModelViewNode myTreeListNode;
        private readonly IWindowsHookManager myWindowsHookManager;
        private readonly IThemedIconManager myThemedIconManager;

        /// <summary>
        /// Chains to the other constructor for the shared setup, then fixes the anchor node so
        /// CreateLayouter always docks to it.
        /// </summary>
        public TreeModelViewWindowContext(Lifetime lifetime,
                                          TreeModelView treeControl,
                                          TreeModelViewNode treeListNode,
                                          IActionManager actionManager,
                                          IWindowsHookManager windowsHookManager,
                                          IThemedIconManager themedIconManager)
            : this(lifetime, treeControl, actionManager, windowsHookManager, themedIconManager)
        {
            myTreeListNode = treeListNode;
        }

        public TreeModelViewWindowContext(Lifetime lifetime,
                                          TreeModelView treeControl,
                                          IActionManager actionManager,
                                          IWindowsHookManager windowsHookManager,
                                          IThemedIconManager themedIconManager)
            : base(lifetime, actionManager)
        {
            myTreeControl = treeControl;

            myWindowsHookManager = windowsHookManager;
            myThemedIconManager = themedIconManager;

            // The first action runs now and the second when the lifetime terminates, so the
            // handler cannot stay attached after the lifetime ends.
            myLifetime.AddBracket(() => myTreeControl.LostFocus += Tree_OnLostFocus,
                () => myTreeControl.LostFocus -= Tree_OnLostFocus);
            myLifetime.AddBracket(() => myTreeControl.Disposed += Tree_Disposed,
                () => myTreeControl.Disposed -= Tree_Disposed);

            myLifetime.AddBracket(() => myTreeControl.TopVisibleNodeIndexChanged += Tree_OnTopVisibleNodeIndexChanged,
                () => myTreeControl.TopVisibleNodeIndexChanged -= Tree_OnTopVisibleNodeIndexChanged);
            myLifetime.AddBracket(() => myTreeControl.LeftCoordChanged += Tree_OnLeftCoordChanged,
                () => myTreeControl.LeftCoordChanged -= Tree_OnLeftCoordChanged);
            myLifetime.AddBracket(() => myTreeControl.FocusedNodeChanged += Tree_OnFocusedNodeChanged,
                () => myTreeControl.FocusedNodeChanged -= Tree_OnFocusedNodeChanged);
            myLifetime.AddBracket(() => myTreeControl.SelectionChanged += Tree_OnSelectionChanged,
                () => myTreeControl.SelectionChanged -= Tree_OnSelectionChanged);
        }

        /// <summary>
        /// Disposal of the tree is reported like a loss of focus.
        /// </summary>
        private void Tree_Disposed(object sender, System.EventArgs e)
        {
            FireAnyOtherAction();
            FireDeactivated();
        }

        private void Tree_OnSelectionChanged(object sender, System.EventArgs e)
        {
            FireAnyOtherAction();
            FireSelectionChanged();
        }

        private void Tree_OnFocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            FireAnyOtherAction();
            FireSelectionChanged();
        }

        private void Tree_OnLeftCoordChanged(object sender, System.EventArgs e)
        {
            FireAnyOtherAction();
            FireScroll();
        }

        private void Tree_OnTopVisibleNodeIndexChanged(object sender, System.EventArgs e)
        {
            FireAnyOtherAction();
            FireScroll();
        }

        private void Tree_OnLostFocus(object sender, System.EventArgs e)
        {
            FireAnyOtherAction();
            FireDeactivated();
        }

        /// <summary>
        /// Without a fixed node, anchors to the focused node, or the first node if none is focused.
        /// An empty tree falls back to the tree window itself. Node rectangles are converted from
        /// client to screen coordinates, and forceFitX is set on both paths.
        /// </summary>
        public override IPopupLayouter CreateLayouter(Lifetime lifetime)
        {
            if (myTreeListNode == null)
            {
                TreeModelViewNode focusedNode = (TreeModelViewNode)(myTreeControl.FocusedNode ?? myTreeControl.Nodes.FirstNode);

                AnchoringRect anchor;
                if (focusedNode != null)
                    anchor = TreeModelViewAnchoringRect.CreateFromNodeStatic(lifetime,
                        myTreeControl, focusedNode, myThemedIconManager).ClientToScreen(lifetime, myWindowsHookManager);
                else
                    anchor = new WindowAnchoringRect(lifetime, myTreeControl, myWindowsHookManager);

                return new DockingLayouter(lifetime, anchor, TreeModelViewAnchoringRect.DefaultAnchoringDispositions, forceFitX: true );
            }
            return new DockingLayouter(lifetime,
                TreeModelViewAnchoringRect.CreateFromNodeStatic(lifetime, myTreeControl, myTreeListNode, myThemedIconManager)
                                          .ClientToScreen(lifetime, myWindowsHookManager),
                TreeModelViewAnchoringRect.DefaultAnchoringDispositions, forceFitX: true);
        }
    }
}
