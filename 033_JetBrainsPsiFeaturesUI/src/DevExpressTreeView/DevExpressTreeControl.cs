/*
 * Hosts abstract-tree nodes in a DevExpress TreeList: every node the list creates becomes a
 * DevExpressTreeNode, and a NodePainter measures and draws the first column. The root node is
 * built on first read of Root. Batch edits go between paired StartTransaction and EndTransaction
 * calls, which may nest and are counted. The outermost pair stores the selection, a ranked list of
 * focus candidates and the top visible row, suppresses focus-change events, resets private
 * TreeList state by reflection, and after NodePool.Flush restores focus, selection and scroll to
 * nodes that are still valid. Hovering over a node image or over clipped text gives a tooltip.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using JetBrains.Annotations;
using JetBrains.Application.AbstractTreeBuilder;
using JetBrains.Application.Icons;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.Icons;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DataFlow;
using JetBrains.UI;
using JetBrains.UI.Controls;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  [ToolboxItem(true)]
  public class DevExpressTreeControl : SafeTreeList, IAbstractTreeControl, ITooltipProvider
  {
    [NotNull] public IUIApplication Environment { get; private set; }

    /// <summary>
    /// Pixels added to every row height in RaiseCalcNodeHeight, so CalcTotalRowsHeight includes
    /// them too.
    /// </summary>
    private const int GapBetweenRows = 2;

    private IContainer components;
    private DevExpressTreeNode myRootNode;
    /// <summary>
    /// Set by the outermost StartTransaction, read back in EndTransaction to restore the scroll
    /// position.
    /// </summary>
    private DevExpressTreeNode myTopVisibleNodeInTransaction;
    private ArrayList mySelectionInTransaction;
    /// <summary>
    /// Focus candidates in order of preference; EndTransaction focuses the first one that is still
    /// valid.
    /// </summary>
    private ArrayList myFocusInTransaction;

    private readonly NodePainter myNodePainter;

    private bool myFullRowSelect;

    /// <summary>
    /// Button of the last mouse-down, recorded in OnMouseDown and not cleared on mouse-up.
    /// </summary>
    private MouseButtons myMouseButton = MouseButtons.None;

    public MouseButtons MouseButton { get { return myMouseButton; } }

    private readonly NodePool myNodePool;
    /// <summary>
    /// Transaction nesting depth; only the outermost StartTransaction and EndTransaction do any
    /// work.
    /// </summary>
    private int myInsideTransaction;
    private int myMinHeight;
    private bool myHideSelection;
    private bool myRootNodeVisible = true;

    [DefaultValue(false)]
    [Browsable(false)]
    public bool HideSelection
    {
      get { return myHideSelection; }
      set { myHideSelection = value; }
    }

    [DefaultValue(true)]
    [Browsable(false)]
    public bool RootNodeVisible
    {
      get { return myRootNodeVisible; }
      set
      {
        // Root builds its node from this flag on first access, so the flag is locked once that
        // node exists.
        if (myRootNode != null)
          throw new InvalidOperationException();

        myRootNodeVisible = value;
      }
    }

    [DefaultValue(false)]
    public bool FullRowSelect
    {
      get { return myFullRowSelect; }
      set { myFullRowSelect = value; }
    }

    protected NodePainter NodePainter
    {
      get { return myNodePainter; }
    }

    internal NodePool NodePool
    {
      get { return myNodePool; }
    }

    internal bool InsideTransaction
    {
      get { return myInsideTransaction > 0; }
    }

    public DevExpressTreeControl([NotNull] IUIApplication environment)
      : base(environment)
    {
      Environment = environment;

      InitializeComponent();

      // Design mode keeps the designer's appearance rather than the system colours.
      if (!IsDesignMode)
        SetDefaultAppearance(this);

      myNodePainter = CreateNodePainter();
      myNodePool = new NodePool(this);

      // Repaints when the icon theme changes; the subscription lives as long as the control's
      // WinForms lifetime.
      environment.Theming.CurrentIconTheme.Change.Advise_NoAcknowledgement(this.DefineWinFormsLifetime(), () =>
        Invalidate());

      // Makes every node the list creates a DevExpressTreeNode, which the casts throughout this
      // class rely on.
      CreateCustomNode += OnCreateCustomNode;
    }

    protected virtual NodePainter CreateNodePainter()
    {
      return new NodePainter(this, Environment);
    }

    /// <summary>
    /// Maps empty area, rows, hidden-selection, selected and focused rows to system colours; the
    /// focused cell has no look of its own, so the whole focused row is highlighted.
    /// </summary>
    public static void SetDefaultAppearance(TreeList tree)
    {
      tree.Appearance.Empty.BackColor = SystemColors.Window;
      tree.Appearance.Empty.Options.UseBackColor = true;
      tree.Appearance.Row.BackColor = SystemColors.Window;
      tree.Appearance.Row.ForeColor = SystemColors.WindowText;
      tree.Appearance.Row.Options.UseBackColor = true;
      tree.Appearance.Row.Options.UseForeColor = true;
      tree.Appearance.HideSelectionRow.BackColor = SystemColors.Control;
      tree.Appearance.HideSelectionRow.ForeColor = SystemColors.ControlText;
      tree.Appearance.HideSelectionRow.Options.UseBackColor = true;
      tree.Appearance.HideSelectionRow.Options.UseForeColor = true;
      tree.Appearance.SelectedRow.BackColor = SystemColors.Highlight;
      tree.Appearance.SelectedRow.ForeColor = SystemColors.HighlightText;
      tree.Appearance.SelectedRow.Options.UseBackColor = true;
      tree.Appearance.SelectedRow.Options.UseForeColor = true;
      tree.Appearance.FocusedRow.BackColor = SystemColors.Highlight;
      tree.Appearance.FocusedRow.ForeColor = SystemColors.HighlightText;
      tree.Appearance.FocusedRow.Options.UseBackColor = true;
      tree.Appearance.FocusedRow.Options.UseForeColor = true;
      tree.OptionsSelection.EnableAppearanceFocusedCell = false;
      tree.OptionsSelection.EnableAppearanceFocusedRow = true;
      // Unwanted and unfixable background gradient.
      tree.OptionsView.EnableAppearanceEvenRow = false;
      tree.OptionsView.EnableAppearanceOddRow = false;
    }

    /// <summary>
    /// Adds the border to the client size; with a 200x100 client and a 4x4 border the control must
    /// be 204x104.
    /// </summary>
    public Size CalcControlSizeByClientSize(Size clientSize)
    {
      return new Size(clientSize.Width + ViewInfo.BorderSize.Width,
        clientSize.Height + ViewInfo.BorderSize.Height);
    }

    protected override bool ProcessDialogKey(Keys keyData)
    {
      // Returns false without calling the base, so this exact key combination is never handled as
      // a dialog key here.
      if (keyData == (Keys.LButton | Keys.Back | Keys.Control))
        return false;

      return base.ProcessDialogKey(keyData);
    }

    protected override void WndProc(ref Message m)
    {
      try
      {
        // Exceptions thrown while handling a window message are logged and not passed on.
        base.WndProc(ref m);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    public IAbstractTreeNode GetNodeByCoords(Point point)
    {
      var hti = CalcHitInfo(point);
      // Only hits on a cell return a node; indents, expand buttons and empty space give null.
      if (hti.HitInfoType == HitInfoType.Cell)
        return (IAbstractTreeNode) hti.Node;
      return null;
    }

    protected override TreeListViewInfo CreateViewInfo()
    {
      return new DevExpressViewInfo(this);
    }

    public int MinHeight
    {
      get
      {
        return myMinHeight;
      }
      set
      {
        myMinHeight = value;
      }
    }

    protected override void RaiseCalcNodeHeight(TreeListNode node, ref int nodeHeight)
    {
      // While disposing, the painter and graphics may be gone, so the base height is used.
      if (Disposing || IsDisposed)
      {
        base.RaiseCalcNodeHeight(node, ref nodeHeight);
        return;
      }

      using (var gc = GraphicsContainer.FromGraphicsOrControl(ViewInfo.GInfo.Graphics, this))
      {
        // Height is the largest of painter height, state image height and MinHeight, plus the gap:
        // painter 16, state images 18, MinHeight 20 gives 22.
        nodeHeight = myNodePainter.GetCellHeight((DevExpressTreeNode)node, gc.Graphics);
        if (StateImageList != null)
        {
          nodeHeight = Math.Max(nodeHeight, StateImageList.ImageSize.Height);
        }

        nodeHeight = Math.Max(nodeHeight, myMinHeight);
        nodeHeight += GapBetweenRows;
      }
    }

    protected virtual void OnCreateCustomNode(object sender, CreateCustomNodeEventArgs e)
    {
      e.Node = new DevExpressTreeNode(e.NodeID, e.Owner);
    }

    protected override void OnPaint(PaintEventArgs args)
    {
      // Skips painting completely while updates are locked, for example during a transaction.
      if (IsLockUpdate) return;
      try
      {
        base.OnPaint(args);
      }
      catch(Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Single-column trees only: an unmodified Left collapses an expanded node with children or
      // else moves to its parent; Right expands a collapsed node with children. Any other key goes
      // to the base.
      if (Columns.Count == 1)
      {
        if (e.Modifiers == Keys.None)
        {
          if (e.KeyCode == Keys.Left && FocusedNode != null)
          {
            if (FocusedNode.Expanded && FocusedNode.HasChildren)
            {
              FocusedNode.Expanded = false;
              e.Handled = true;
            }
            else if (FocusedNode.ParentNode != null)
            {
              FocusedNode = FocusedNode.ParentNode;
              e.Handled = true;
            }
          }
          if (e.KeyCode == Keys.Right && FocusedNode != null && !FocusedNode.Expanded && FocusedNode.HasChildren)
          {
            FocusedNode.Expanded = true;
            e.Handled = true;
          }
        }
      }
      if (!e.Handled)
        base.OnKeyDown(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      myMouseButton = e.Button;
      base.OnMouseDown(e);
    }

    /// <summary>
    /// Widest row found recursively: painter width plus indentation; a level-2 node 80 wide with
    /// TreeLevelWidth 18 needs 116. Only expanded nodes' children are visited.
    /// </summary>
    private int CalcNodesWidthInternal([NotNull] TreeListNodes nodes)
    {
      using (var gc = GraphicsContainer.FromGraphicsOrControl(ViewInfo.GInfo.Graphics, this))
      {
        int result = 0;
        foreach (DevExpressTreeNode node in nodes)
        {
          int childWidth = myNodePainter.GetCellWidth(node, gc.Graphics) + node.Level * TreeLevelWidth;
          result = Math.Max(result, childWidth);
          if (node.Nodes != null && node.Nodes.Count > 0 && node.Expanded)
            result = Math.Max(result, CalcNodesWidthInternal(node.Nodes));
        }
        return result;
      }
    }

    public int CalculateRequiredColumnWidth([NotNull] TreeListColumn column)
    {
      int result = CalcNodesWidthInternal(Nodes);
      // Adds one more level of indentation when root lines are shown, and room for a state image.
      if (OptionsView.ShowRoot)
        result += TreeLevelWidth;
      if (StateImageList != null)
        result += StateImageList.ImageSize.Width;
      return result;
    }

    public virtual void BestFitTreeColumn([NotNull] TreeListColumn column)
    {
      // One pixel beyond the computed width.
      column.Width = CalculateRequiredColumnWidth(column) + 1;
    }

    /// <summary>
    /// Sums row heights through RaiseCalcNodeHeight, so the minimum and gap apply; collapsed
    /// subtrees are skipped.
    /// </summary>
    private int CalcRowsHeightInternal([NotNull] TreeListNodes nodes)
    {
      int result = 0;
      foreach (TreeListNode node in nodes)
      {
        int height = 0;
        RaiseCalcNodeHeight(node, ref height);
        result += height;
        if (node.Expanded)
          result += CalcRowsHeightInternal(node.Nodes);
      }
      return result;
    }

    public int CalcTotalRowsHeight()
    {
      return CalcRowsHeightInternal(Nodes);
    }

    protected override void RaiseCustomDrawNodeCell(CustomDrawNodeCellEventArgs e)
    {
      // Only column 0 of this list's own nodes is drawn by the painter; other cells go back to the
      // default drawing.
      if (e.Column.AbsoluteIndex == 0 && ReferenceEquals(e.Node.TreeList, this))
      {
        // Painting tree here.
        // XtraTreeList does tree painting with OS native methods and shows it every time we call paint event.
        // When control loses focus and is repainted, there appears effect of flashing tree lines and focus rectangle before we paint all over it.

        DevExpressTreeNode node = (DevExpressTreeNode)e.Node;
        if (node != null)
        {
          // A row counts as selected if it is in Selection, or if it has focus in single-select
          // mode; the focus frame needs both real keyboard focus and ShowFocusedFrame, and
          // HideSelection turns off both.
          var selected = Selection.Contains(e.Node);
          var focused = FocusedNode == e.Node && ContainsFocus;
          if (focused && !OptionsSelection.MultiSelect)
            selected = true;
          if (!OptionsView.ShowFocusedFrame)
            focused = false;

          e.Handled = myNodePainter.Paint(node, selected && !myHideSelection, focused && !myHideSelection, e);
        }
        else
          e.Handled = false;
      }
      else
        e.Handled = false;
    }

    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);

      // Painting depends on ContainsFocus, so the whole control is redrawn at once when focus
      // changes.
      Refresh();
    }

    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus(e);

      Refresh();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    protected override void RaiseFocusedNodeChanged(TreeListNode oldNode, TreeListNode newNode)
    {
      // Focus events are held back during a transaction; EndTransaction lowers the counter before
      // its own FocusedNode assignment, so that one is raised.
      if (InsideTransaction)
        return;
      base.RaiseFocusedNodeChanged(oldNode, newNode);
    }

    public TreeListNode FocusedNode
    {
      get { return base.FocusedNode; }
      // Setting focus also makes that node the only selected one, inside one update; null leaves
      // the selection empty.
      set
      {
        BeginUpdate();
        base.FocusedNode = value;
        Selection.Clear();
        TreeListNode node = base.FocusedNode;
        if (node != null)
          Selection.Add(node);
        EndUpdate();
      }
    }

    private static void ExpandAllInternal([NotNull] TreeListNodes nodes)
    {
      foreach (TreeListNode node in nodes)
      {
        // Expands collapsed nodes that have children and recurses into every child list.
        if (!node.Expanded && node.HasChildren)
        {
          node.Expanded = true;
        }
        ExpandAllInternal(node.Nodes);
      }
    }

    public override void ExpandAll()
    {
      // Runs inside a transaction, so layout is rebuilt once and focus and selection are restored
      // afterwards.
      StartTransaction();
      ExpandAllInternal(Nodes);
      EndTransaction();
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
    #endregion

    #region IAbstractTreeControl Members

    public IAbstractTreeNode Root
    {
      get
      {
        if (DesignMode)
          return null;

        // Built on first read: a visible root is a top-level node appended with empty data, and a
        // hidden root is a DevExpressHiddenRootNode with id -1 over the top-level Nodes
        // collection.
        if (myRootNode == null)
        {
          if (myRootNodeVisible)
          {
            myRootNode = (DevExpressTreeNode) AppendNode(EmptyList<object>.InstanceList, null);
          }
          else
          {
            myRootNode = new DevExpressHiddenRootNode(-1, Nodes);
          }
        }
        return myRootNode;
      }
    }

    public event ExpandedChangedHandler ExpandedChanged;
    
    /// <summary>
    /// Notifies subscribers; then, outside a transaction, it scrolls so that the first child of a
    /// node just expanded is shown.
    /// </summary>
    public void RaiseExpandedChanged(IAbstractTreeNode node)
    {
      if (ExpandedChanged != null)
        ExpandedChanged(this, node);
      if (!InsideTransaction && node.Expanded)
      {
        TreeListNode tln = (TreeListNode) node;
        if (tln.Nodes.Count > 0)
        {
          MakeNodeVisible(tln.Nodes[0]);
        }
      }
    }
    #endregion

    public virtual void StartTransaction()
    {
      // Nested calls only raise the counter.
      if (++myInsideTransaction > 1)
        return;

      BeginUpdate();
      BeginUnboundLoad();

      // Stores the top visible row so EndTransaction can scroll back to it if it survives.
      myTopVisibleNodeInTransaction = (DevExpressTreeNode)GetNodeByVisibleIndex(TopVisibleNodeIndex);

      mySelectionInTransaction = new ArrayList();
      foreach (TreeListNode node in Selection)
        mySelectionInTransaction.Add(node);

      // HACK: TreeList does not have method like GetFocusedNode() that returns the node where a FocusedNode would move if a node is deleted.
      // We want this node to get the FocusedNode after the EndTransaction.
      myFocusInTransaction = new ArrayList();
      // Candidate order is the focused node, its later siblings, its earlier siblings from nearest
      // outward, then its ancestors. With focus on the second of four children of a top-level node
      // P the list is: focused, third, fourth, first, P.
      if (FocusedNode != null)
      {
        myFocusInTransaction.Add(FocusedNode);
        TreeListNode parent = FocusedNode.ParentNode;
        if (parent != null)
        {
          int index = parent.Nodes.IndexOf(FocusedNode);
          if (index >= 0)
          {
            for (int i = index + 1; i < parent.Nodes.Count; i++)
              myFocusInTransaction.Add(parent.Nodes[i]);
            for (int i = index - 1; i >= 0; i--)
              myFocusInTransaction.Add(parent.Nodes[i]);
          }
          do
          {
            myFocusInTransaction.Add(parent);
            parent = parent.ParentNode;
          }
          while (parent != null);
        }
      }

      // Next two calls are to avoid uncommited changes in DevExpress' TreeList and must be called after we store a focused node.
      InvokePrivate("SetFocusedRowIndexCore", new object[]{-1});
      // Clears focus through private TreeList methods, after the candidates are stored, so that
      // removing nodes cannot move focus in the middle of the batch.
      InvokePrivate("SetFocusedNodeCore", new object[]{null});
    }

    /// <summary>
    /// Calls the first non-public TreeList instance method whose name and parameter count match;
    /// throws InvalidOperationException if none is found.
    /// </summary>
    private void InvokePrivate(string name, object[] args)
    {
      foreach (MethodInfo method in typeof(TreeList).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
      {
        if (method.Name == name && method.GetParameters().Length == args.Length)
        {
          method.Invoke(this, args);
          return;
        }
      }
      throw new InvalidOperationException("Method " + name + " not found");
    }

    public virtual void EndTransaction()
    {
      // Inner calls only lower the counter; the restore below runs once, for the outermost call.
      if (myInsideTransaction > 1)
      {
        --myInsideTransaction;
        return;
      }

      // HACK: Look at comment above in StartTransaction() method. Must be called before NodePool.Flush(),
      // otherwise RaiseFocusedNodeChanged() may give focus to a node "destroyed" with NodePool.Flush().
      InvokePrivate("SetFocusedRowIndexCore", new object[]{-1});
      InvokePrivate("SetFocusedNodeCore", new object[]{null});
      
      // Clears TreeList's private node counters, auto heights and cached top node so that the
      // layout after the flush is computed from scratch.
      InvokePrivate("ResetNodesCounters", EmptyArray<object>.Instance);
      InvokePrivate("ClearAutoHeights", EmptyArray<object>.Instance);
      typeof(TreeList).GetField("topVisibleNode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, null);

      myNodePool.Flush();
      LayoutChanged();
      ViewInfo.CalcViewInfo();

      // FocusedNode works differently when InsideTransaction and outside - it switches focus immediately after focused node is removed, not when EndTransaction is called.
      // Thus we should set current valid node from a focused node list.

      TreeListNode focusedAfterTransactionNode = null;
      // The first candidate that is still valid wins; if none is, the first top-level node is
      // used.
      foreach (DevExpressTreeNode node in myFocusInTransaction)
      {
        if (node != null && node.IsValid)
        {
          focusedAfterTransactionNode = node;
          break;
        }
      }

      if (focusedAfterTransactionNode == null && Nodes.Count > 0)
        focusedAfterTransactionNode = Nodes[0];

      myFocusInTransaction = null;

      ArrayList selectedAfterUpdateNodes = new ArrayList();
      foreach (DevExpressTreeNode node in mySelectionInTransaction)
      {
        if (node != null && node.IsValid)
          selectedAfterUpdateNodes.Add(node);
      }
      mySelectionInTransaction = null;

      // Lowered before focus is assigned, so RaiseFocusedNodeChanged is no longer held back.
      --myInsideTransaction;

      Selection.Clear();

      if (selectedAfterUpdateNodes.Count == 0)
      {
        FocusedNode = focusedAfterTransactionNode;
        if (FocusedNode != null)
          Selection.Add(FocusedNode);
      }
      else
      {
        // Keeps the chosen focus if it is still selected, or else focuses the last selected node
        // that survived.
        if (!selectedAfterUpdateNodes.Contains(focusedAfterTransactionNode))
          focusedAfterTransactionNode = (TreeListNode) selectedAfterUpdateNodes[selectedAfterUpdateNodes.Count - 1];
        FocusedNode = focusedAfterTransactionNode;
        foreach (TreeListNode node in selectedAfterUpdateNodes)
          Selection.Add(node);
      }

      EndUnboundLoad();
      RaiseNodesReloaded();
      EndUpdate();

      // Scrolls back to the stored top row if that node still exists, or else to the top.
      if (myTopVisibleNodeInTransaction != null && myTopVisibleNodeInTransaction.IsValid)
      {
        TopVisibleNodeIndex = GetVisibleIndexByNode(myTopVisibleNodeInTransaction);
      }
      else
      {
        TopVisibleNodeIndex = 0;
      }

      if (FocusedNode != null)
      {
        // Checks that the restored focus points at a live node and that focus on the first node
        // means row index zero.
        Logger.Assert(((DevExpressTreeNode)FocusedNode).IsValid, "Focused node should be valid");
        if (FocusedNode == Nodes[0])
          Logger.Assert(FocusedRowIndex == 0, "FocusedRowIndex should be zero");
      }
    }

    /// <summary>
    /// When a row is not drawn as a full-row selection and indents use the row style, the indent
    /// area gets the node's RowBackColor, or the row background if that colour is empty.
    /// </summary>
    public class DevExpressViewInfo : TreeListViewInfo
    {
      public DevExpressViewInfo(TreeList treeList) : base(treeList)
      {
      }

      public override void UpdateRowPaintAppearance(RowInfo ri)
      {
        base.UpdateRowPaintAppearance(ri);

        bool fullRowSelect = ((DevExpressTreeControl) TreeList).FullRowSelect;
        if (!fullRowSelect || !ri.Selected)
        {
          if (TreeList.OptionsView.ShowIndentAsRowStyle)
          {
            Color backColor = ((DevExpressTreeNode) ri.Node).RowBackColor;
            if (backColor == Color.Empty)
              backColor = ri.Appearance.BackColor;
            ri.IndentInfo.Appearance.BackColor = backColor;
            ri.IndentInfo.Appearance.Options.UseBackColor = true;
          }
        }
      }
    }

    /// <summary>
    /// An image with non-empty tooltip text gives that text as the tooltip. Otherwise, text that
    /// runs past the visible area gets its full rich text as a tooltip, shifted 3 pixels up and
    /// left over the text. With LeftCoord 0 and ClientWidth 200, text ending at 250 qualifies.
    /// Other points return null.
    /// </summary>
    public virtual ITooltipInfo GetTooltip(Lifetime lifetime, Point point)
    {
      TreeListHitTest ht = ViewInfo.GetHitTest(point);
      if (ht.HitInfoType == HitInfoType.Cell)
      {
        var node = (DevExpressTreeNode) ht.Node;
        CellInfo cell = ht.CellInfo;
        if (cell != null)
        {
          Rectangle itemR;
          PresentableItemImage image = myNodePainter.ImageHitTest(node, cell.Bounds, point, out itemR);
          if (image != null && image.ToolTipText != null && image.ToolTipText!= string.Empty)
            return new JetBrains.UI.SrcView.Tooltips.TooltipInfo(image.ToolTipText, itemR);

          if (myNodePainter.TextHitTest(node, cell.Bounds, point, out itemR))
          {
            var rt = node.RichText;

            // Checking text width when the text cannot be shown and we need tooltip.
            if (itemR.Right - LeftCoord > ClientWidth || itemR.Left < LeftCoord)
            {
              IWindowlessControl c = WindowlessControl.Create(rt);
              IAnchoringRect rect = new StaticAnchoringRect(lifetime, RectangleToScreen(itemR).ToAvalonRect96())
                .Transform(lifetime, new System.Windows.Vector(-3, -3));
              DockingLayouter layouter = new DockingLayouter(lifetime, rect, new[]
                                                                               {
                                                                                 new Anchoring2D(Anchoring.Second,
                                                                                   Anchoring.Second),
                                                                                 new Anchoring2D(Anchoring.Last,
                                                                                   Anchoring.Second)
                                                                               });
              return new JetBrains.UI.SrcView.Tooltips.TooltipInfo(c, itemR) {Layouter = layouter};
            }
          }
        }
      }
      return null;
    }
  }
}
