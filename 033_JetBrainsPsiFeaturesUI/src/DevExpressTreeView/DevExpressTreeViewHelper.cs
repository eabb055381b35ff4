/*
 * Static wrappers that pass one fixed node-to-text conversion to the base class's search,
 * selection, focus-query and dump routines, so callers match and print nodes by their trimmed
 * ToString text.
 */
using System;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    public class DevExpressTreeViewHelper : DevExpressTreeViewHelperBase
    {
        public static TreeListNode FindNodeByName(TreeListNode node, string name)
        {
            return FindNodeByName(node, name, GetNodePresentationForDump);
        }

        public static void SelectNodeByName(TreeList list, string name)
        {
            SelectNodeByName(list, name, GetNodePresentationForDump);
        }

        public static string GetFocusedNode(TreeList list)
        {
            return GetFocusedNode(list, GetNodePresentationForDump);
        }

        public static string DumpNodesRecursive(TreeList view, bool visibleOnly = false, bool asyncTree = false)
        {
            return DumpNodesRecursive(view, GetNodePresentationForDump, visibleOnly, asyncTree);
        }

        public static string DumpNodesRecursiveGuarded(TreeList view, bool visibleOnly = false, bool asyncTree = false)
        {
            return DumpNodesRecursiveGuarded(view, GetNodePresentationForDump, visibleOnly, asyncTree);
        }

        /// <summary>
        /// All five wrappers use this; trimming means leading or trailing whitespace in a node's
        /// text never affects name matching or dumps, and a null node throws.
        /// </summary>
        static string GetNodePresentationForDump(TreeListNode node)
        {
            return node.ToString().Trim();
        }
    }
}
