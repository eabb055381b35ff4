/*
 * Captures the visible state of a TreeModelView (expanded nodes, selected nodes, the focused
 * node's path and the top visible row) and reapplies it to the same view later. Nodes are
 * remembered by DataValue, not by node object, so Restore works on whatever nodes the model's
 * GetNodes returns for those values at that time. Save clears all collections first, so each call
 * replaces the previous snapshot, and Restore only has something to apply after a Save.
 * TreeModelViewStateChecked extends this with the checked leaves of a TreeModelViewChecked, saved
 * after and restored after the base state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.BindableLinq.Interfaces;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Util;
using JetBrains.Util.Collections;
using JetBrains.Util.Logging;
using System.Windows.Forms;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    public class TreeModelViewState
    {
        private readonly TreeModelView myView;

        /// <summary>
        /// A set of data values, so a value shared by several nodes is stored once; on restore,
        /// every node carrying that value is expanded.
        /// </summary>
        private readonly JetHashSet<object> myExpandedNodes = new JetHashSet<object>();
        private readonly JetHashSet<object> mySelectedNodes = new JetHashSet<object>();
        /// <summary>
        /// Path from the root level down to the focused node. Each entry pairs the node's index
        /// among its siblings with its data value, and the first entry is the root-level ancestor.
        /// </summary>
        private readonly List<Pair<int, object>> myFocusedPath = new List<Pair<int, object>>();
        /// <summary>
        /// Row index read from the view at Save and written back twice by Restore.
        /// </summary>
        private int myTopVisible;

        public TreeModelViewState(TreeModelView view)
        {
            myView = view;
        }

        public TreeModelView View
        {
            get { return myView; }
        }

        public virtual void Save()
        {
            // Clearing here makes a repeated Save a fresh snapshot rather than a merge with the
            // previous one.
            myExpandedNodes.Clear();
            mySelectedNodes.Clear();
            myFocusedPath.Clear();

            SaveFocusedPath(myView.ModelFocusedNode);
            SaveExpanded(myView.Nodes);
            SaveSelected(myView.Nodes);

            myTopVisible = myView.TopVisibleNodeIndex;
        }

        /// <summary>
        /// Recurses upward through GetNodeContainer and inserts each step at the front, so the list
        /// ends up root-first. Example: focused C is child 1 of B, which is child 2 of root A at
        /// Roots index 0, giving [(0,A),(2,B),(1,C)]. A null focused node leaves the path empty.
        /// </summary>
        private void SaveFocusedPath(TreeModelNode node)
        {
            if (node == null)
                return;

            int index;
            TreeModelNode parent = myView.Model.GetNodeContainer(node);
            if (parent != null)
                index = parent.Children.IndexOf(node);
            else
                index = myView.Model.Roots.IndexOf(node);

            myFocusedPath.Insert(0, new Pair<int, object>(index, node.DataValue));
            SaveFocusedPath(parent);
        }

        /// <summary>
        /// Only descends into expanded nodes, so an expanded node under a collapsed parent is not
        /// recorded.
        /// </summary>
        private void SaveExpanded(IEnumerable nodes)
        {
            foreach (TreeModelViewNode viewNode in nodes)
            {
                if (viewNode.Expanded)
                {
                    TreeModelNode modelNode = viewNode.ToModel();
                    myExpandedNodes.Add(modelNode.DataValue);
                    SaveExpanded(viewNode.Nodes);
                }
            }
        }

        /// <summary>
        /// Unlike SaveExpanded, this descends into any node that already has child view nodes,
        /// expanded or not, so selections under collapsed parents are kept.
        /// </summary>
        private void SaveSelected(IEnumerable nodes)
        {
            foreach (TreeModelViewNode viewNode in nodes)
            {
                if (viewNode.Selected)
                    mySelectedNodes.Add(viewNode.ToModel().DataValue);

                if (viewNode.HasChildren && viewNode.Nodes.Count > 0)
                    SaveSelected(viewNode.Nodes);
            }
        }

        /// <summary>
        /// Expansion runs first so the focus and selection steps work on an expanded tree. The top
        /// row is applied again at the end so the saved scroll position wins over any change made
        /// by focusing or selecting.
        /// </summary>
        public virtual void Restore()
        {
            RestoreExpandedNodes();
            myView.TopVisibleNodeIndex = myTopVisible;
            RestoreFocusedNode();
            RestoreSelectedNodes();
            myView.TopVisibleNodeIndex = myTopVisible;
        }

        /// <summary>
        /// Takes the deepest node FindLastKnownChild could match on the saved path. If every entry
        /// except the last matched, the focused node's own value is gone, so the node at its saved
        /// sibling index is focused, clamped to the last child. Example: saved index 5 and the
        /// parent now has 3 children gives the child at index 2. With an empty path nothing is
        /// focused.
        /// </summary>
        void RestoreFocusedNode()
        {
            int lastIndex;
            TreeModelNode node = FindLastKnownChild(out lastIndex);

            IBindableView<TreeModelNode> view = node != null ? node.Children : myView.Model.Roots;
            // With a one-entry path and no match, lastIndex is -1 and node is null, so the
            // fallback index is taken from the model's roots.
            if (lastIndex == myFocusedPath.Count - 2)
            {
                int childIndex = myFocusedPath[lastIndex + 1].First;
                if ( childIndex >= 0 )
                {
                    if ( childIndex < view.Count )
                        node = view[ childIndex ];
                    else if ( view.Count > 0 )
                        node = view[ view.Count - 1 ];
                }
            }

            if (node != null)
            {
                myView.ModelFocusedNode = node;
            }
        }

        /// <summary>
        /// For each path entry, finds all nodes carrying that value and keeps those whose parent
        /// was among the previous level's matches (every match at level 0); the first kept node
        /// becomes the candidate. If none chain to the previous level, all nodes found at this
        /// level become the parents for the next one, and node stays the last one iterated.
        /// lastIndex is the last entry that had any node; entries with no nodes leave node and
        /// lastIndex unchanged.
        /// </summary>
        TreeModelNode FindLastKnownChild(out int lastIndex)
        {
            TreeModelNode node = null;
            lastIndex = -1;

            LocalList<TreeModelNode> parentList = new LocalList<TreeModelNode>();
            LocalList<TreeModelNode> result = new LocalList<TreeModelNode>();

            for (int i = 0; i < myFocusedPath.Count; i++)
            {
                result.Clear();
                List<TreeModelNode> nodes = myView.Model.GetNodes(myFocusedPath[i].Second).ToList();
                foreach (TreeModelNode child in nodes)
                {
                    // Called for every candidate found, whether or not it ends up chained to the
                    // previous level.
                    myView.EnsureModelToView(child);
                    lastIndex = i;
                    node = child;

                    if (parentList.Contains(child.Parent) || i == 0)
                        result.Add(child);
                }

                if (result.Count > 0)
                {
                    parentList = result;
                    node = result[0];
                }
                else
                {
                    parentList.Clear();
                    parentList.AddRange(nodes);
                }
            }

            return node;
        }

        /// <summary>
        /// Every node carrying a saved value is selected; nodes for which EnsureModelToView returns
        /// null are skipped.
        /// </summary>
        private void RestoreSelectedNodes()
        {
            foreach (object value in mySelectedNodes)
            {
                List<TreeModelNode> modelNodes = myView.Model.GetNodes(value).ToList();
                foreach (TreeModelNode modelNode in modelNodes)
                {
                    TreeModelViewNode viewNode = myView.EnsureModelToView(modelNode);
                    if (viewNode != null)
                        viewNode.Selected = true;
                }
            }
        }

        private void RestoreExpandedNodes()
        {
            foreach (object value in myExpandedNodes)
            {
                List<TreeModelNode> modelNodes = myView.Model.GetNodes(value).ToList();
                foreach (TreeModelNode modelNode in modelNodes)
                {
                    TreeModelViewNode viewNode = myView.EnsureModelToView(modelNode);
                    if (viewNode != null)
                        viewNode.Expanded = true;
                }
            }
        }
    }

    /// <summary>
    /// Adds check-box state on top of the base snapshot, for views of type TreeModelViewChecked.
    /// </summary>
    public class TreeModelViewStateChecked : TreeModelViewState
    {
        /// <summary>
        /// Data values of checked nodes that have no children.
        /// </summary>
        private readonly JetHashSet<object> myChecked = new JetHashSet<object>();

        public TreeModelViewStateChecked(TreeModelView view) : base(view)
        {
            // Save and RestoreChecked still test the type with "as" and skip the checked state
            // when it does not match.
            Logger.Assert(view is TreeModelViewChecked, "TreeModelViewChecked is expected for TreeModelViewStateChecked");

        }

        public override void Save()
        {
            base.Save();
            myChecked.Clear();

            TreeModelViewChecked checkedModelView = View as TreeModelViewChecked;
            if (checkedModelView != null && checkedModelView.Model != null)
                SaveChecked(checkedModelView, checkedModelView.Model.RootsUnsorted);
        }

        public override void Restore()
        {
            base.Restore();

            RestoreChecked();
        }

        /// <summary>
        /// Walks the whole model through the unsorted collections, regardless of expansion. Only
        /// checked nodes without children are recorded; parents are never stored.
        /// </summary>
        private void SaveChecked(TreeModelViewChecked view, IEnumerable<TreeModelNode> items)
        {
            foreach (TreeModelNode node in items)
            {
                if (view.GetNodeState(node) == CheckState.Checked && !node.HasChildren)
                    myChecked.Add(node.DataValue);
                if (node.HasChildren)
                    SaveChecked(view, node.ChildrenUnsorted);
            }
        }

        /// <summary>
        /// Sets Checked on every node carrying each saved value. It runs after base.Restore in
        /// Restore.
        /// </summary>
        private void RestoreChecked()
        {
            TreeModelViewChecked checkedModelView = View as TreeModelViewChecked;
            if (checkedModelView == null)
                return;

            foreach (object value in myChecked)
            {
                foreach (TreeModelNode node in checkedModelView.Model.GetNodes(value))
                {
                    checkedModelView.SetNodeState(node, CheckState.Checked);
                }
            }
        }
    }
}
