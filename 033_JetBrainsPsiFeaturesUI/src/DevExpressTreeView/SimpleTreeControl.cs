/*
 * A single-column, read-only DevExpress tree list with no column headers, grid lines or root. It
 * keeps its one column at least as wide as both the content and the client area, and adds its own
 * click, selection and keyboard rules. Best fit is recomputed after reload, expand and collapse,
 * and the result is stored in ColumnBestFitWidth; WndProc applies it again on resize. OnMouseDown
 * records the press point and moves focus or selection. OnMouseUp clears that point if the pointer
 * has moved too far, and OnClick raises NodeClick only while the point is still set. Up and Down
 * skip rows that CanFocusNode rejects and can wrap around.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.ViewInfo;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Interop.WinApi;
using JetBrains.UI.Controls.Utils;
using JetBrains.Util.Logging;
using Nodes = DevExpress.XtraTreeList.Nodes;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class SimpleTreeControl : DevExpressTreeControl, IDataRuleProvider
  {
    /// <summary>
    /// This is the only column the control creates, and all of the width logic targets it.
    /// </summary>
    private readonly TreeListColumn myTreeListColumn;
    private bool myCyclicScroll;
    /// <summary>
    /// Point.Empty (0,0) also means "no pending click", so OnClick ignores a press made exactly at
    /// the client origin.
    /// </summary>
    private Point myMouseClickPoint = Point.Empty;
    private TreeNodeMouseHandler myNodeClick;
    private TreeNodeMouseHandler myNodeDoubleClick;

    public SimpleTreeControl(IUIApplication environment) : base(environment)
    {
      myTreeListColumn = new TreeListColumn();
      myTreeListColumn.OptionsColumn.ReadOnly = true;
      myTreeListColumn.OptionsColumn.AllowFocus = true;
      myTreeListColumn.VisibleIndex = 0;

      // Registers this instance under TREE_CONTROL so that data-context consumers can fetch the
      // control. GetDataRules returns these rules.
      myDataRules = DataRules.AddRule<SimpleTreeControl>("Self", TREE_CONTROL, this);

      // In design mode the column and options are not set up, but the event handlers below are
      // still attached.
      if (!IsDesignMode)
      {
        BeginInit();
        Columns.AddRange(new[]
                           {
                             myTreeListColumn
                           });

        OptionsBehavior.Editable = false;
        OptionsBehavior.MoveOnEdit = true;
        OptionsBehavior.ExpandNodeOnDrag = true;
        OptionsBehavior.ShowToolTips = true;
        OptionsBehavior.ResizeNodes = true;
        OptionsBehavior.AutoSelectAllInEditor = true;
        OptionsBehavior.AutoChangeParent = true;
        OptionsBehavior.CloseEditorOnLostFocus = true;
        OptionsBehavior.SmartMouseHover = true;
        OptionsBehavior.AutoNodeHeight = false;
        OptionsBehavior.DragNodes = false;

        OptionsView.AutoWidth = false;
        OptionsView.ShowButtons = true;
        OptionsView.ShowColumns = false;
        OptionsView.ShowIndicator = false;
        OptionsView.ShowIndentAsRowStyle = false;
        OptionsView.ShowHorzLines = false;
        OptionsView.ShowVertLines = false;
        OptionsView.ShowRoot = false;
        OptionsView.ShowFocusedFrame = false;

        EndInit();
      }

      // Each of these three handlers runs best fit again, so the column width follows changes in
      // content.
      NodesReloaded += OnNodesReloaded;
      AfterExpand += OnAfterExpand;
      AfterCollapse += OnAfterCollapse;
    }

    public event TreeNodeMouseHandler NodeClick
    {
      add { myNodeClick += value; }
      remove { myNodeClick -= value; }
    }

    public event TreeNodeMouseHandler NodeDoubleClick
    {
      add { myNodeDoubleClick += value; }
      remove { myNodeDoubleClick -= value; }
    }

    /// <summary>
    /// When set, a double click on the Root node is dropped before base handling and before
    /// NodeDoubleClick is raised.
    /// </summary>
    public bool SkipDoubleClickOnRoot { get; set; }

    public static readonly DataConstant<SimpleTreeControl> TREE_CONTROL = new
      DataConstant<SimpleTreeControl>("TreeControl");

    readonly IList<IDataRule> myDataRules;
    public bool CyclicScroll
    {
      get
      {
        return myCyclicScroll;
      }
      set
      {
        myCyclicScroll = value;
      }
    }

    /// <summary>
    /// The column width is the larger of the best-fit width and the client width minus the
    /// indicator width and 1. For example, best fit 120 with client 300 and no indicator gives 299;
    /// best fit 400 gives 400.
    /// </summary>
    protected virtual void SetProperColumnWidth(int clientWidth)
    {
      int firstsColumnWidth = OptionsView.ShowIndicator ? ViewInfo.ViewRects.IndicatorWidth : 0;
      myTreeListColumn.Width = Math.Max(ColumnBestFitWidth, clientWidth - firstsColumnWidth - 1);
    }

    protected virtual int ColumnBestFitWidth { get; set; }

    /// <summary>
    /// For its own column, base best fit first produces the content width, which is stored. The
    /// column is then widened to the client area. Both width changes sit inside one
    /// BeginUpdate/EndUpdate pair.
    /// </summary>
    public override void BestFitTreeColumn(TreeListColumn column)
    {
      if (column == myTreeListColumn)
      {
        BeginUpdate();
        base.BestFitTreeColumn(myTreeListColumn);
        ColumnBestFitWidth = myTreeListColumn.Width;
        SetProperColumnWidth(ClientWidth);
        EndUpdate();
      }
      else
      {
        base.BestFitTreeColumn(column);
      }
    }

    IEnumerable<IDataRule> IDataRuleProvider.GetDataRules()
    {
      return myDataRules;
    }

    protected override void WndProc(ref Message m)
    {
      WindowsMessages message = (WindowsMessages) m.Msg;

      // With AutoWidth on, a resize sets the column back to the stored best-fit width before base
      // handles the message.
      if (OptionsView.AutoWidth)
      {
        if ((message == WindowsMessages.WM_SIZING || message == WindowsMessages.WM_SIZE) && myTreeListColumn.Width != ColumnBestFitWidth)
          myTreeListColumn.Width = ColumnBestFitWidth;
        base.WndProc(ref m);
      }
      else
      {
        if (message == WindowsMessages.WM_SIZE)
        {
          // The low word of LParam in WM_SIZE carries the new width.
          ushort width = Macros.LOWORD((uint) m.LParam.ToInt32());
          Size clientSize = ClientSize;

          // When growing, base handles the resize first so that ClientWidth already reflects the
          // new size. When shrinking, the column is narrowed from the message width before base
          // processes the resize.
          if (clientSize.Width < width)
          {
            base.WndProc(ref m);
            SetProperColumnWidth(ClientWidth);
          }
          else
          {
            // The width from the message is reduced by the gap between ClientSize.Width and
            // ClientWidth. For example, width 300 with a gap of 17 passes 282, and
            // SetProperColumnWidth takes off 1 more.
            SetProperColumnWidth(width - (ClientSize.Width - ClientWidth) - 1);
            base.WndProc(ref m);
          }
        }
        else
        {
          base.WndProc(ref m);
        }
      }
    }

    protected void OnNodesReloaded(object sender, EventArgs e)
    {
      // Best fit is skipped while inside a transaction or when AutoWidth is on. The collapse and
      // expand handlers follow the same rule.
      if (!InsideTransaction && !OptionsView.AutoWidth)
        BestFitTreeColumn(myTreeListColumn);
    }

    private void OnAfterCollapse(object sender, NodeEventArgs e)
    {
      if (!InsideTransaction && !OptionsView.AutoWidth)
        BestFitTreeColumn(myTreeListColumn);
    }

    private void OnAfterExpand(object sender, NodeEventArgs e)
    {
      if (!InsideTransaction && !OptionsView.AutoWidth)
        BestFitTreeColumn(myTreeListColumn);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // The press point is stored before base runs, because OnMouseUp and OnClick depend on it.
      myMouseClickPoint = new Point(e.X, e.Y);

      base.OnMouseDown(e);

      var hitInfo = ViewInfo.GetHitTest(myMouseClickPoint);
      // Only a press on a row hit-type carrying a DevExpressTreeNode, with no modifier keys and
      // with the left or right button, goes on to change focus or selection.
      if (hitInfo.HitInfoType != HitInfoType.RowIndicator || hitInfo.Node == null)
        return;

      var node = hitInfo.Node as DevExpressTreeNode;
      if (node == null)
        return;
      if (ModifierKeys != Keys.None || !(MouseButton == MouseButtons.Left || MouseButton == MouseButtons.Right))
        return;

      if (OptionsSelection.MultiSelect)
      {
        // Pressing an already selected node inside a multi-selection only moves focus. The
        // selection is copied, focus is changed, and the copied set is put back.
        if (Selection.Contains(node))
        {
          if (Selection.Count > 1)
          {
            BeginUpdate();
            ArrayList selection = new ArrayList(Selection);
            FocusedNode = node;
            Selection.Clear();
            foreach (Nodes.TreeListNode oldNode in selection)
            {
              Selection.Add(oldNode);
            }
            EndUpdate();
          }
        }
        else
        {
          // Pressing an unselected node makes it the only selected node.
          BeginUpdate();
          Selection.Clear();
          FocusedNode = node;
          Selection.Add(FocusedNode);
          EndUpdate();
        }
      }
      else
      {
        if (FocusedNode != node)
          FocusedNode = node;
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      // Moving beyond the system double-click rectangle counts as a drag, and clearing the point
      // stops OnClick from raising NodeClick.
      if (Math.Abs(e.X - myMouseClickPoint.X) > SystemInformation.DoubleClickSize.Width ||
          Math.Abs(e.Y - myMouseClickPoint.Y) > SystemInformation.DoubleClickSize.Height)
      {
        myMouseClickPoint = Point.Empty;
      }

      base.OnMouseUp(e);
    }

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);

      if (!myMouseClickPoint.Equals(Point.Empty))
      {
        TreeListHitTest hitInfo = ViewInfo.GetHitTest(myMouseClickPoint);
        if (hitInfo.HitInfoType == HitInfoType.RowIndicator && hitInfo.Node != null)
        {
          var node = hitInfo.Node as DevExpressTreeNode;

          // In multi-select mode, a right click on a selected node only moves focus, while any
          // other plain left or right click leaves the node as the only selection. NodeClick below
          // fires regardless of modifiers or button, and node is null when the hit node isn't a
          // DevExpressTreeNode.
          if (ModifierKeys == Keys.None)
            if (MouseButton == MouseButtons.Left || MouseButton == MouseButtons.Right)
            {
              if (OptionsSelection.MultiSelect)
              {
                if (MouseButton == MouseButtons.Right && Selection.Contains(node))
                {
                  if (FocusedNode != node)
                    FocusedNode = node;
                }
                else
                {
                  BeginUpdate();
                  Selection.Clear();
                  FocusedNode = node;
                  Selection.Add(FocusedNode);
                  EndUpdate();
                }
              }
            }
          // Exceptions from NodeClick handlers are logged, not rethrown.
          try
          {
            if (myNodeClick != null)
              myNodeClick(MouseButton, myMouseClickPoint, node);
          }
          catch (Exception exception)
          {
            JetBrains.Util.Logger.LogException(exception);
          }
        }
      }
    }

    protected override void OnDoubleClick(EventArgs e)
    {
      // Double clicks use the current cursor position, not the recorded press point.
      Point mousePoint = PointToClient(MousePosition);
      var hitInfo = ViewInfo.GetHitTest(mousePoint);
      if (SkipDoubleClickOnRoot)
      {
        if (hitInfo.Node != null && Root == hitInfo.Node)
          return;
      }
      base.OnDoubleClick(e);

      if (hitInfo.HitInfoType == HitInfoType.RowIndicator && hitInfo.Node != null)
      {
        try
        {
          if (myNodeDoubleClick != null)
          {
            myNodeDoubleClick(MouseButton, mousePoint, (DevExpressTreeNode)hitInfo.Node);
          }
        }
        catch (Exception exception)
        {
          JetBrains.Util.Logger.LogException(exception);
        }
      }
    }

    public override Nodes.TreeListNode MoveFirst()
    {
      // In multi-select mode, jumping to the first node leaves only the focused node selected.
      // MoveLastVisible does the same for the last visible node.
      var node = base.MoveFirst();
      if (OptionsSelection.MultiSelect)
      {
        Selection.Clear();
        Selection.Add(this.FocusedNode);
      }

      return node;
    }

    public override Nodes.TreeListNode MoveLastVisible()
    {
      var node = base.MoveLastVisible();
      if (OptionsSelection.MultiSelect)
      {
        Selection.Clear();
        Selection.Add(this.FocusedNode);
      }

      return node;
    }

    /// <summary>
    /// Keeps the focused row visible after a key move. For Down, the view scrolls one row when the
    /// following row has no layout info or its bottom passes ClientHeight. For Up, it scrolls back
    /// one row when the focused row is at or above the top row.
    /// </summary>
    private void UpdateTopVisibleNode(Keys key)
    {
      if (key == Keys.Down)
      {
        var nextNode = GetNodeByVisibleIndex(FocusedRowIndex + 1);
        RowInfo nextRowInfo = ViewInfo.RowsInfo[nextNode];
        if (nextNode != null)
        {
          if (nextRowInfo != null)
          {
            Rectangle bounds = nextRowInfo.Bounds;
            if (bounds.Bottom <= ClientHeight)
              return;
          }
          TopVisibleNodeIndex += 1;
        }
      }
      if (key == Keys.Up)
      {
        if (TopVisibleNodeIndex > 0 &&
            (FocusedRowIndex - TopVisibleNodeIndex < 1))
          TopVisibleNodeIndex -= 1;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      int focusedRowIndex = FocusedRowIndex;
      base.OnKeyDown(e);
      // Custom movement applies only when base left the key unhandled and focus unchanged, and
      // there is at least one row and a focused row.
      if (e.Handled || focusedRowIndex != FocusedRowIndex)
        return;

      if (RowCount == 0 || focusedRowIndex == -1)
        return;

      if (e.KeyCode == Keys.Down)
      {
        // The loop starts at the next row and wraps with modulo. With CyclicScroll it visits every
        // other row once; without it, it stops once the index wraps. For example, with RowCount 5
        // and focused row 3, the cyclic order is 4, 0, 1, 2 and the non-cyclic order is just 4.
        for (int i = (FocusedRowIndex + 1) % RowCount;
          myCyclicScroll && i != FocusedRowIndex || !myCyclicScroll && i > FocusedRowIndex;
          i = (i + 1) % RowCount)
        {
          var node = GetNodeByVisibleIndex(i);
          if (CanFocusNode(FocusedNode, node))
          {
            BeginUpdate();

            FocusedRowIndex = i;
            Selection.Clear();
            Selection.Add(FocusedNode);

            EndUpdate();
            break;
          }
        }
        // The key is marked handled even when no focusable row was found.
        UpdateTopVisibleNode(e.KeyCode);
        e.Handled = true;
      }
      else if (e.KeyCode == Keys.Up)
      {
        // Adding RowCount before subtracting 1 keeps the index from going negative. For example,
        // with RowCount 5 and focused row 1, the cyclic order is 0, 4, 3, 2 and the non-cyclic
        // order is just 0.
        for (int i = (FocusedRowIndex + RowCount - 1) % RowCount;
          myCyclicScroll && i != FocusedRowIndex || !myCyclicScroll && i < FocusedRowIndex;
          i = (i + RowCount - 1) % RowCount)
        {
          var node = GetNodeByVisibleIndex(i);
          if (CanFocusNode(FocusedNode, node))
          {
            BeginUpdate();

            FocusedRowIndex = i;

            Selection.Clear();
            Selection.Add(FocusedNode);

            EndUpdate();
            break;
          }
        }
        UpdateTopVisibleNode(e.KeyCode);
        e.Handled = true;
      }
      else if (e.KeyCode == (Keys.A))
      {
        // Ctrl+A is accepted whether the modifiers report ControlKey or Control.
        if (e.Modifiers == Keys.ControlKey || e.Modifiers == Keys.Control)
        {
          if (OptionsSelection.MultiSelect)
          {
            BeginUpdate();
            Selection.Clear();
            SelectAll(Nodes);
            EndUpdate();
          }
        }
      }
    }

    /// <summary>
    /// The recursion enters only expanded nodes, so children of collapsed nodes stay unselected.
    /// </summary>
    private void SelectAll(Nodes.TreeListNodes nodes)
    {
      foreach (Nodes.TreeListNode node in nodes)
      {
        Selection.Add(node);
        if (node.Expanded)
          SelectAll(node.Nodes);
      }
    }
  }
}
