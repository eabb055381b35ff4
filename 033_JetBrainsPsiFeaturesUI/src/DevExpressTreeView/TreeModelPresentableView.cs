using System.ComponentModel;
using System.Drawing;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// A tree model view with one column, the model column, whose cell shows each node as its presenter presents it:
  /// rich text and icons in a <see cref="PresentableItem"/>. Without a presenter a node shows its data value's text.
  /// </summary>
  [ToolboxItem(false)]
  public class TreeModelPresentableView : TreeModelView
  {
    private TreeModelViewColumn myModelColumn;
    private StructuredPresenter<TreeModelNode, IPresentableItem> myPresenter;

    public TreeModelPresentableView(ITreeViewController controller, IUIApplication environment,
      ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager, IActionManager actionManager)
      : base(controller, environment, tooltipManager, windowsHookManager, actionManager)
    {
    }

    public TreeModelPresentableView(TreeModel model, ITreeViewController controller, IUIApplication environment,
      ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager, IActionManager actionManager)
      : base(model, controller, environment, tooltipManager, windowsHookManager, actionManager)
    {
    }

    public TreeModelViewColumn ModelColumn
    {
      get { return myModelColumn; }
    }

    /// <summary>
    /// Setting another presenter presents every node again.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public StructuredPresenter<TreeModelNode, IPresentableItem> Presenter
    {
      get { return myPresenter; }
      set
      {
        if (myPresenter == value)
          return;
        myPresenter = value;
        if (Model != null)
          UpdateAllNodesPresentation();
      }
    }

    /// <summary>
    /// The bounds of the node's row where it is laid out; null when it is not among the shown rows.
    /// </summary>
    public Rectangle? GetNodeBounds(TreeModelViewNode node)
    {
      var row = ViewInfo.RowsInfo[node];
      return row == null ? (Rectangle?) null : row.Bounds;
    }

    protected override void Initialize()
    {
      base.Initialize();
      myModelColumn = AddColumn();
    }

    protected override void InitializeCells(TreeModelViewNode viewNode, TreeModelNode modelNode)
    {
      viewNode.SetValue(myModelColumn, new PresentableItem());
    }

    protected override void UpdateNodeCells(TreeModelViewNode viewNode, TreeModelNode modelNode, PresentationState state)
    {
      var item = new PresentableItem();
      if (myPresenter != null)
        myPresenter.UpdateItem(modelNode, item, state);
      else
        item.RichText = modelNode.DataValue == null ? "" : modelNode.DataValue.ToString();
      viewNode.SetValue(myModelColumn, item);
    }
  }
}
