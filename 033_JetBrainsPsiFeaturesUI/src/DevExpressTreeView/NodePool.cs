namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    using System.Collections;
    using System.Reflection;
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using JetBrains.Application.AbstractTreeBuilder;
    using JetBrains.Util;
    using DevExpress.XtraTreeList.Nodes;

    // A node pool allows us to avoid allocating/freeing nodes when we
    // change the selection. It stores a set of allocated nodes that have
    // been told to hide themselves, and returns values from this set
    // when the NodePool.Alloc method is called. Once allocated, the
    // nodes are removed from the pool. When the selection is changed
    // (in AbstractDevExpressTreeView.UpdateEnvironment) any remaining
    // allocated nodes can be removed from the tree and freed.
    //
    // A node pool, whilst against the reSharper way of doing things
    // by reusing virtual nodes, seems to give kick-ass performance
    // and doesn't hurt Memory test results. When you're 524 and up a
    // tree, you need every performance bonus you can get :)
    internal class NodePool
    {
        [NotNull] private readonly DevExpressTreeControl myTreeControl;
        [NotNull] private JetHashSet<DevExpressTreeNode> myNodes = new JetHashSet<DevExpressTreeNode>();

        [NotNull]
        private OneToSetMap<IAbstractTreeNode, DevExpressTreeNode> myChildren =
            new OneToSetMap<IAbstractTreeNode, DevExpressTreeNode>();

        public NodePool([NotNull] DevExpressTreeControl treeControl)
        {
            myTreeControl = treeControl;
        }

        /// <summary>
        /// Adds the node and every descendant; each node with a parent is also indexed under that
        /// parent so Alloc can hand it back for the same parent.
        /// </summary>
        public void Add([NotNull] DevExpressTreeNode node)
        {
            myNodes.Add(node);

            if (node.Parent != null)
                myChildren.Add(node.Parent, node);

            // Recurse
            foreach (DevExpressTreeNode childNode in node.Nodes)
                Add(childNode);
        }

        /// <summary>
        /// A node counts as filtered while it sits in the pool, that is, until Alloc takes it or
        /// Flush runs.
        /// </summary>
        public bool IsFiltered(DevExpressTreeNode node)
        {
            return myNodes.Contains(node);
        }

        /// <summary>
        /// Returns null when nothing is pooled under this parent, and the caller must then create a
        /// node itself.
        /// </summary>
        [CanBeNull]
        public DevExpressTreeNode Alloc(DevExpressTreeNode parent)
        {
            if (!myChildren.ContainsKey(parent))
                return null;

            // Returns the first pooled child at once; the loop exits after one removal, so
            // changing the set during enumeration is never continued.
            foreach (DevExpressTreeNode childNode in myChildren[parent])
            {
                myChildren.Remove(parent, childNode);
                myNodes.Remove(childNode);

                // We've re-used an existing node. Clear out the node state / cached visuals.
                // If we don't do this, we get odd flicker issues when node ownered drawn
                // elelements are drawn over the cached content of a previously selected node.
                childNode.ResetNodeState();

                // Override base behaviour and return existing virtual nodes.
                return childNode;
            }
            return null;
        }

        // Remove all filtered nodes from the tree. This is called after the
        // selection has changed, in order to remove remaining filtered nodes.
        public void Flush()
        {
            // Remove any remaining items. No need to manually remove the node
            // from the underlying TreeLinkNode:Nodes collection - Remove decrements
            // the count and leaves the value in place.
            foreach (DevExpressTreeNode parent in myChildren.Keys)
            {
                // Reaches the private "nodes" ArrayList of TreeListNodes by reflection; this
                // depends on the DevExpress field name and throws if it is renamed.
                FieldInfo fi = typeof (TreeListNodes).GetField("nodes", BindingFlags.NonPublic | BindingFlags.Instance);
                // Children of the hidden root live in the control's top-level Nodes collection,
                // not in the root node's own.
                var nodes = (ArrayList) fi.GetValue(parent is DevExpressHiddenRootNode
                    ? myTreeControl.Nodes
                    : parent.Nodes);

                foreach (DevExpressTreeNode child in myChildren[parent])
                    nodes.Remove(child);

                // Fudge the parent's HasChildren flag if the array list is now empty
                if (nodes.Count == 0)
                    parent.HasChildren = false;
            }
            // Both collections are cleared so nothing flushed can be allocated again or reported
            // as filtered.
            myChildren.Clear();
            myNodes.Clear();
        }
    }
}
