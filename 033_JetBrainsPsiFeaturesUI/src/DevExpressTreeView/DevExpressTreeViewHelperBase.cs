/*
 * Static helpers that find, select and dump nodes of a DevExpress TreeList. Name matching uses
 * either a caller-supplied presentation function (exact match) or each node's ToString
 * (case-insensitive substring). Both searches call ExpandAll before they walk the tree. They walk
 * children depth-first in order, so results follow the visual top-to-bottom order. Selection ends
 * by pumping the message queue once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Automation;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using JetBrains.UI.SrcView.Automation.UIA;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public abstract partial class DevExpressTreeViewHelperBase
  {
    /// <summary>
    /// Only descendants of the given node are compared, never the node itself. The first match in
    /// depth-first order is returned, otherwise null.
    /// </summary>
    public static TreeListNode FindNodeByName(TreeListNode node, string name, Func<TreeListNode, string> presentation)
    {
      node.ExpandAll();
      foreach (TreeListNode subNode in node.Nodes)
      {
        if (presentation(subNode) == name)
          return subNode;

        var findNode = FindNodeByName(subNode, name, presentation);
        if (findNode != null)
          return findNode;
      }

      return null;
    }

    /// <summary>
    /// Root nodes are never compared themselves, only searched under. The loop stops at the first
    /// root whose subtree yields a match.
    /// </summary>
    public static void SelectNodeByName(TreeList list, string name, Func<TreeListNode, string> presentation)
    {
      for (var i = 0; i < list.Nodes.Count; i++)
      {
        var node = list.Nodes[i];

        var findNode = FindNodeByName(node, name, presentation);
        if (findNode != null)
        {
          SelectNode(list, findNode);
          break;
        }
      }
    }

    /// <summary>
    /// Clears the old selection first so only this node ends up selected. It pumps messages once so
    /// the control handles the focus change before the caller continues.
    /// </summary>
    protected static void SelectNode(TreeList list, [NotNull] TreeListNode node)
    {
      list.Selection.Clear();
      list.Selection.Add(node);
      list.FocusedNode = node;
      JetDispatcher.PumpMessagesOnce();
    }

    /// <summary>
    /// If nothing is focused, FocusedNode is passed to presentation as null.
    /// </summary>
    public static string GetFocusedNode(TreeList list, Func<TreeListNode, string> presentation)
    {
      return presentation(list.FocusedNode);
    }

    public static IList<TreeListNode> EnumerateNodes(TreeList view)
    {
      return FindNodesByPartOfName(view, "");
    }

    /// <summary>
    /// Upper-cases both the node text and the pattern so the match ignores case. ExpandAll on each
    /// root expands its whole subtree before the recursive helper adds matching descendants after
    /// their parent.
    /// </summary>
    public static IList<TreeListNode> FindNodesByPartOfName(TreeList view, string name)
    {
      var results = new List<TreeListNode>();
      foreach (TreeListNode nde in view.Nodes)
      {
        if (nde.ToString().ToUpper().Contains(name.ToUpper()))
        {
          results.Add(nde);
        }
        nde.ExpandAll();
        FindNodesByPartOfName(name, ref results, nde);
      }
      return results;
    }

    private static void FindNodesByPartOfName(string name, ref List<TreeListNode> results, TreeListNode rootNode)
    {
      foreach (TreeListNode nde in rootNode.Nodes)
      {
        if (nde.ToString().ToUpper().Contains(name.ToUpper()))
        {
          results.Add(nde);
        }
        FindNodesByPartOfName(name, ref results, nde);
      }
    }


    /// <summary>
    /// Appends the ParseNode output of each root node in order, starting each with an empty string
    /// as its second argument.
    /// </summary>
    public static string DumpNodesRecursive(TreeList view, Func<TreeListNode, string> presentation, bool visibleOnly = false, bool asyncTree = false)
    {
      var result = new StringBuilder();
      for (var i = 0; i < view.Nodes.Count; i++)
      {
        var node = view.Nodes[i];
        result.Append(ParseNode(node, "", presentation, visibleOnly, asyncTree));
      }
      return result.ToString();
    }

    /// <summary>
    /// Runs the dump through the shell threading component's reentrancy guard. It returns whatever
    /// the lambda has written by the time Execute returns, and string.Empty otherwise.
    /// </summary>
    public static string DumpNodesRecursiveGuarded(TreeList view, Func<TreeListNode, string> presentation, bool visibleOnly = false, bool asyncTree = false)
    {
      var result = string.Empty;
      Shell.Instance.GetComponent<IThreading>().ReentrancyGuard.Execute(
        "GuardedExecute",
        () => { result = DumpNodesRecursive(view, presentation, visibleOnly, asyncTree); });
      return result;
    }

    /// <summary>
    /// Maps the native window handle of each descendant automation element back to a WinForms
    /// control. It returns the first that is a TreeList, or null.
    /// </summary>
    public static TreeList GetTreeList(AutomationElement root)
    {
      var controls = root.Search(TreeScope.Descendants).All();
      return controls.Select(obj => obj.Current.NativeWindowHandle).Select((int handle) => Control.FromHandle(new IntPtr(handle))).OfType<TreeList>().FirstOrDefault();
    }
  }
}
