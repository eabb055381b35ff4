// Stand-in for the IDE platform's tree browser (JetBrains.Application.UI.TreeBrowser): the data keys a tree browser
// panel publishes (its descriptor, the model nodes in focus or selected, its tree actions, its occurrence
// navigation, its cell presentations), the export formats of a tree, and the panel's tree actions.
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Application.ResultList;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.Application.UI.TreeBrowser
{
  public enum ExportTreeViewFormat { PlainText, Xml }

  public interface ITreePanelActions
  {
    void ExpandAll();
    void CollapseAll();
    void FocusOn(TreeModelNode node);
  }

  public interface ITreeViewCellPresentationsProvider
  {
    IPresentableItem[] GetCellPresentations(TreeModelNode treeModelNode);
  }

  public static class TreeModelBrowser
  {
    public static readonly DataConstant<ITreeViewController> TREE_MODEL_DESCRIPTOR = new DataConstant<ITreeViewController>("TreeModelDescriptor");
    public static readonly DataConstant<TreeModelNode> TREE_MODEL_NODE = new DataConstant<TreeModelNode>("TreeModelNode");
    public static readonly DataConstant<IList<TreeModelNode>> TREE_MODEL_NODES = new DataConstant<IList<TreeModelNode>>("TreeModelNodes");
    public static readonly DataConstant<ITreePanelActions> TREE_ACTIONS = new DataConstant<ITreePanelActions>("TreeActions");
    public static readonly DataConstant<IResultListHandler> NAVIGATE_OCCURRENCE_PROVIDER = new DataConstant<IResultListHandler>("NavigateOccurrenceProvider");
    public static readonly DataConstant<ITreeViewCellPresentationsProvider> TREE_VIEW_CELL_PRESENTATIONS_PROVIDER =
      new DataConstant<ITreeViewCellPresentationsProvider>("TreeViewCellPresentationsProvider");
  }
}
