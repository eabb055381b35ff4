// Stand-in for DevExpress XtraTreeList (DevExpress.XtraTreeList.TreeList): a WinForms tree list that keeps columns,
// nodes and their values, focus, selection and expansion, raises the events and overridable hooks its users hook
// into, and draws itself as a plain grid (indent, expand box, state image, cell text). It has the non-public members
// that callers reach by reflection: SetFocusedNodeCore, SetFocusedRowIndexCore, ResetNodesCounters, ClearAutoHeights
// and the field topVisibleNode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Handler;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList
{
  public class TreeList : Control, ISupportInitialize
  {
    private readonly Dictionary<TreeListNode, int> myAutoHeights = new Dictionary<TreeListNode, int>();
    private TreeListColumnCollection myColumns;
    private TreeListViewInfo myViewInfo;
    private List<TreeListNode> myVisibleNodes;
    private TreeListNode myFocusedNode;
    private TreeListNode topVisibleNode;
    private int myTopVisibleIndex;
    private int myLeftCoord;
    private int myNextNodeId;
    private int myLockUpdate;
    private int myUnboundLoad;

    public TreeList()
    {
      SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
               ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
      Nodes = new TreeListNodes(this);
      Data = new TreeListData(this);
      Selection = new TreeListMultiSelection(this);
    }

    public TreeListNodes Nodes { get; }
    public TreeListData Data { get; }
    public TreeListMultiSelection Selection { get; }
    public TreeListColumnCollection Columns => myColumns ?? (myColumns = CreateColumns());
    public TreeListViewInfo ViewInfo => myViewInfo ?? (myViewInfo = CreateViewInfo());
    public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
    public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
    public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
    public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
    public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
    public ShowButtonModeEnum ShowButtonMode { get; set; }
    public BorderStyles BorderStyle { get; set; }
    public ImageList StateImageList { get; set; }
    public int TreeLevelWidth { get; set; } = 18;
    public int RowHeight { get; set; } = -1;
    public int LeftCoord
    {
      get => myLeftCoord;
      set
      {
        if (myLeftCoord == value) return;
        myLeftCoord = value;
        LayoutChanged();
        LeftCoordChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public int IndicatorWidth { get; set; } = 12;
    public int ClientHeight => ViewInfo.ViewRects.Client.Height;
    public int RowCount => VisibleNodesCount;
    public bool HasFocus => ContainsFocus;
    public ViewStyleHashtable Styles { get; } = new ViewStyleHashtable();
    public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel();

    /// <summary>The in-place editor of the focused cell while one is open (ShowEditor); it is not shown here.</summary>
    public BaseEdit ActiveEditor { get; private set; }

    public event CancelEventHandler ShowingEditor;
    public event EventHandler ShownEditor, HiddenEditor;
    public event BaseContainerValidateEditorEventHandler ValidatingEditor;

    /// <summary>Opens an editor on the focused cell, holding the cell's value, unless a handler cancels.</summary>
    public void ShowEditor()
    {
      // The editor opens whatever OptionsBehavior.Editable, OptionsColumn.ReadOnly or the column's
      // repository item say, unlike DevExpress, which does not open an editor on a cell that
      // cannot be edited.
      if (FocusedNode == null || FocusedColumn == null) return;
      var showing = new CancelEventArgs();
      ShowingEditor?.Invoke(this, showing);
      if (showing.Cancel) return;
      ActiveEditor = new BaseEdit {EditValue = FocusedNode.GetValue(FocusedColumn)};
      ShownEditor?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Puts the open editor's value into the cell when the handlers find it valid.</summary>
    public void PostEditor()
    {
      if (ActiveEditor == null || FocusedNode == null || FocusedColumn == null) return;
      var validating = new BaseContainerValidateEditorEventArgs(ActiveEditor.EditValue);
      ValidatingEditor?.Invoke(this, validating);
      if (validating.Valid) FocusedNode.SetValue(FocusedColumn, validating.Value);
    }

    /// <summary>The place of a top-level node among the top-level nodes.</summary>
    public int GetNodeIndex(TreeListNode node) => Nodes.IndexOf(node);

    /// <summary>
    /// The editor is dropped without raising HiddenEditor, and nothing in this stub raises that
    /// event. In DevExpress, HiddenEditor fires whenever the in-place editor closes.
    /// </summary>
    public void CancelCurrentEdit() => ActiveEditor = null;

    /// <summary>The layout of a column's editor in a cell: its repository item.</summary>
    public object CreateColumnEditViewInfo(TreeListColumn column) => column?.ColumnEdit;

    public void BeginInit() => BeginUpdate();
    public void EndInit() => EndUpdate();
    public int ClientWidth => ViewInfo.ViewRects.Client.Width;
    public bool IsLockUpdate => myLockUpdate > 0;
    protected bool IsDesignMode => DesignMode;
    public TreeListColumn FocusedColumn { get; set; }
    public IEnumerable<TreeListColumn> VisibleColumns => Columns.Cast<TreeListColumn>().Where(x => x.Visible).OrderBy(x => x.VisibleIndex);
    public int VisibleColumnCount => VisibleColumns.Count();

    public event CreateCustomNodeEventHandler CreateCustomNode;
    public event FocusedNodeChangedEventHandler FocusedNodeChanged;
    public event EventHandler SelectionChanged;
    public event NodeEventHandler AfterExpand, AfterCollapse;
    public event BeforeExpandEventHandler BeforeExpand;
    public event BeforeCollapseEventHandler BeforeCollapse;
    public event CalcNodeHeightEventHandler CalcNodeHeight;
    public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
    public event CustomDrawColumnHeaderEventHandler CustomDrawColumnHeader;
    public event CustomDrawNodeImagesEventHandler CustomDrawNodeImages;
    public event GetNodeDisplayValueEventHandler GetNodeDisplayValue;
    public event GetCustomNodeCellEditEventHandler GetCustomNodeCellEdit, CustomNodeCellEdit;
    public event CellValueChangedEventHandler CellValueChanged;
    public event EventHandler NodesReloaded;
    public event EventHandler TopVisibleNodeIndexChanged, LeftCoordChanged;

    protected virtual TreeListColumnCollection CreateColumns() => new TreeListColumnCollection(this);
    protected virtual TreeListViewInfo CreateViewInfo() => new TreeListViewInfo(this);
    protected virtual TreeListHandler CreateHandler() => new TreeListHandler(this);

    /// <summary>A node of the tree list's kind; a <see cref="CreateCustomNode"/> handler may give its own.</summary>
    protected virtual TreeListNode CreateNode(int nodeID, TreeListNodes owner)
    {
      var e = new CreateCustomNodeEventArgs(nodeID, owner);
      CreateCustomNode?.Invoke(this, e);
      return e.Node ?? new TreeListNode(nodeID, owner);
    }

    #region Nodes and values

    /// <summary>Appends a node under the parent (null: at the top); a list as data gives the values of the columns by index.</summary>
    public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
    {
      var owner = parentNode?.Nodes ?? Nodes;
      var node = CreateNode(myNextNodeId++, owner);
      owner.AddNode(node);
      if (nodeData is IList values)
        for (var i = 0; i < values.Count; i++)
          Data.SetValue(node.Id, i, values[i], false);
      LayoutChanged();
      return node;
    }

    public TreeListNode AppendNode(object nodeData, int parentNodeId) => AppendNode(nodeData, FindNodeByID(parentNodeId));

    public TreeListNode FindNodeByID(int id) => AllNodes(Nodes).FirstOrDefault(x => x.Id == id);

    internal static IEnumerable<TreeListNode> AllNodes(TreeListNodes nodes)
    {
      foreach (TreeListNode node in nodes)
      {
        yield return node;
        foreach (var child in AllNodes(node.Nodes)) yield return child;
      }
    }

    public void DeleteNode(TreeListNode node)
    {
      if (node?.Owner == null) return;
      var removed = AllNodes(node.Nodes).Concat(new[] {node}).ToList();
      node.Owner.RemoveNode(node);
      foreach (var gone in removed)
      {
        Selection.RemoveSilently(gone);
        Data.Remove(gone.Id);
      }
      if (removed.Contains(myFocusedNode)) SetFocusedNodeCore(null);
      if (removed.Contains(topVisibleNode)) topVisibleNode = null;
      LayoutChanged();
    }

    /// <summary>The key a column is stored under: its index, for a column, an index or a field name.</summary>
    internal object ColumnKey(object columnId)
    {
      switch (columnId)
      {
        case TreeListColumn column: return column.AbsoluteIndex;
        case string field when Columns[field] != null: return Columns[field].AbsoluteIndex;
        default: return columnId;
      }
    }

    internal void SetNodeValue(TreeListNode node, object columnId, object value)
    {
      OnSetValue(node, columnId, value);
      // CellValueChanged fires for every value set through a node, including values set in code.
      // In DevExpress, setting a value in code does not raise this event.
      CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(columnId as TreeListColumn, node, value));
      Invalidate();
    }

    protected virtual void OnSetValue(TreeListNode node, object columnID, object val) => Data.SetValue(node.Id, columnID, val, false);

    public RepositoryItem GetNodeCellEdit(TreeListNode node, TreeListColumn column)
    {
      var e = new GetCustomNodeCellEditEventArgs(column, node, column?.ColumnEdit);
      GetCustomNodeCellEdit?.Invoke(this, e);
      CustomNodeCellEdit?.Invoke(this, e);
      return e.RepositoryItem;
    }

    internal string GetNodeDisplayText(TreeListNode node, object columnId)
    {
      var column = columnId as TreeListColumn ?? (ColumnKey(columnId) is int index && index >= 0 && index < Columns.Count ? Columns[index] : null);
      var e = new GetNodeDisplayValueEventArgs(column, node) {Value = node.GetValue(columnId)};
      GetNodeDisplayValue?.Invoke(this, e);
      var edit = column == null ? null : GetNodeCellEdit(node, column);
      return edit != null ? edit.GetDisplayText(e.Value) : e.Value?.ToString() ?? "";
    }

    #endregion

    #region Focus, selection, expansion

    public TreeListNode FocusedNode
    {
      get => myFocusedNode;
      set
      {
        SetFocusedNodeCore(value);
        if (value != null) MakeNodeVisible(value);
      }
    }

    public int FocusedRowIndex
    {
      get => GetVisibleIndexByNode(myFocusedNode);
      set => FocusedNode = GetNodeByVisibleIndex(value);
    }

    /// <summary>Whether focus may move from one node to another; any shown node may get it.</summary>
    protected virtual bool CanFocusNode(TreeListNode oldNode, TreeListNode newNode) => newNode != null && newNode.Visible;

    /// <summary>Paints the node's row again.</summary>
    public void InvalidateNode(TreeListNode node)
    {
      var row = myViewInfo != null && myViewInfo.IsValid ? myViewInfo.RowsInfo[node] : null;
      if (row != null) Invalidate(row.Bounds);
      else Invalidate();
    }

    private void SetFocusedNodeCore(TreeListNode node)
    {
      var old = myFocusedNode;
      if (old == node) return;
      myFocusedNode = node;
      RaiseFocusedNodeChanged(old, node);
      Invalidate();
    }

    private void SetFocusedRowIndexCore(int index) => myFocusedNode = index < 0 ? null : GetNodeByVisibleIndex(index);

    protected virtual void RaiseFocusedNodeChanged(TreeListNode oldNode, TreeListNode newNode) =>
      FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(oldNode, newNode));

    protected internal virtual void OnSelectionChanged()
    {
      SelectionChanged?.Invoke(this, EventArgs.Empty);
      Invalidate();
    }

    internal void ChangeExpanded(TreeListNode node, bool expand, Action apply)
    {
      var allowed = true;
      if (expand) RaiseBeforeExpand(node, ref allowed);
      else RaiseBeforeCollapse(node, ref allowed);
      if (!allowed) return;
      apply();
      LayoutChanged();
      if (expand) RaiseAfterExpand(node);
      else RaiseAfterCollapse(node);
    }

    protected virtual void RaiseBeforeExpand(TreeListNode node, ref bool canExpand)
    {
      var e = new BeforeExpandEventArgs(node) {CanExpand = canExpand};
      BeforeExpand?.Invoke(this, e);
      canExpand = e.CanExpand;
    }

    protected virtual void RaiseBeforeCollapse(TreeListNode node, ref bool canCollapse)
    {
      var e = new BeforeCollapseEventArgs(node) {CanCollapse = canCollapse};
      BeforeCollapse?.Invoke(this, e);
      canCollapse = e.CanCollapse;
    }

    protected virtual void RaiseAfterExpand(TreeListNode node) => AfterExpand?.Invoke(this, new NodeEventArgs(node));
    protected virtual void RaiseAfterCollapse(TreeListNode node) => AfterCollapse?.Invoke(this, new NodeEventArgs(node));

    public virtual void ExpandAll()
    {
      BeginUpdate();
      foreach (TreeListNode node in Nodes) node.ExpandAll();
      EndUpdate();
    }

    public void CollapseAll()
    {
      BeginUpdate();
      foreach (var node in AllNodes(Nodes).ToList()) node.Expanded = false;
      EndUpdate();
    }

    #endregion

    #region Visible rows

    /// <summary>The nodes shown as rows, top to bottom: the visible nodes whose parents are all expanded.</summary>
    public IList<TreeListNode> VisibleNodes => myVisibleNodes ?? (myVisibleNodes = CollectVisible(Nodes, new List<TreeListNode>()));

    private static List<TreeListNode> CollectVisible(TreeListNodes nodes, List<TreeListNode> result)
    {
      foreach (TreeListNode node in nodes)
      {
        if (!node.Visible) continue;
        result.Add(node);
        if (node.Expanded) CollectVisible(node.Nodes, result);
      }
      return result;
    }

    public int VisibleNodesCount => VisibleNodes.Count;
    public TreeListNode GetNodeByVisibleIndex(int index) => index >= 0 && index < VisibleNodes.Count ? VisibleNodes[index] : null;
    public int GetVisibleIndexByNode(TreeListNode node) => node == null ? -1 : VisibleNodes.IndexOf(node);

    /// <summary>
    /// No scroll bars are shown and the mouse wheel is not handled in this stub.
    /// TopVisibleNodeIndex and LeftCoord change only when set in code or by MakeNodeVisible, unlike
    /// DevExpress, where the user scrolls with scroll bars and the wheel.
    /// </summary>
    public int TopVisibleNodeIndex
    {
      get => topVisibleNode != null && GetVisibleIndexByNode(topVisibleNode) >= 0 ? GetVisibleIndexByNode(topVisibleNode) : Math.Min(myTopVisibleIndex, Math.Max(0, VisibleNodes.Count - 1));
      set
      {
        var old = TopVisibleNodeIndex;
        myTopVisibleIndex = Math.Max(0, value);
        topVisibleNode = GetNodeByVisibleIndex(myTopVisibleIndex);
        LayoutChanged();
        if (old != TopVisibleNodeIndex) TopVisibleNodeIndexChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public void MakeNodeVisible(TreeListNode node)
    {
      for (var parent = node.ParentNode; parent != null; parent = parent.ParentNode)
        if (!parent.Expanded) parent.Expanded = true;
      var index = GetVisibleIndexByNode(node);
      if (index < 0) return;
      if (index < TopVisibleNodeIndex) TopVisibleNodeIndex = index;
      else
      {
        if (!ViewInfo.IsValid) ViewInfo.CalcViewInfo();
        var last = ViewInfo.RowsInfo.Count == 0 ? -1 : ViewInfo.RowsInfo[ViewInfo.RowsInfo.Count - 1].VisibleIndex;
        if (last >= 0 && index > last) TopVisibleNodeIndex = TopVisibleNodeIndex + index - last;
      }
    }

    public virtual TreeListNode MoveFirst() => FocusedNode = GetNodeByVisibleIndex(0);
    public virtual TreeListNode MoveLastVisible() => FocusedNode = GetNodeByVisibleIndex(VisibleNodes.Count - 1);
    public TreeListNode MoveNext() => FocusedNode = GetNodeByVisibleIndex(FocusedRowIndex + 1) ?? FocusedNode;

    private void ResetNodesCounters() => myVisibleNodes = null;
    private void ClearAutoHeights() => myAutoHeights.Clear();

    internal int GetRowHeight(TreeListNode node)
    {
      if (myAutoHeights.TryGetValue(node, out var height)) return height;
      RaiseCalcNodeHeight(node, ref height);
      return myAutoHeights[node] = Math.Max(1, height);
    }

    protected virtual void RaiseCalcNodeHeight(TreeListNode node, ref int nodeHeight)
    {
      nodeHeight = RowHeight > 0 ? RowHeight : Font.Height + 4;
      var e = new CalcNodeHeightEventArgs(node, nodeHeight);
      CalcNodeHeight?.Invoke(this, e);
      nodeHeight = e.NodeHeight;
    }

    #endregion

    #region Updates

    public void BeginUpdate() => myLockUpdate++;

    public void EndUpdate()
    {
      if (myLockUpdate > 0) myLockUpdate--;
      LayoutChanged();
    }

    public void BeginUnboundLoad()
    {
      myUnboundLoad++;
      BeginUpdate();
    }

    public void EndUnboundLoad()
    {
      if (myUnboundLoad > 0) myUnboundLoad--;
      EndUpdate();
    }

    /// <summary>Forgets the rows and heights worked out before; the layout is made again at the next paint.</summary>
    public void LayoutChanged()
    {
      ResetNodesCounters();
      ClearAutoHeights();
      if (myViewInfo != null) myViewInfo.IsValid = false;
      if (!IsLockUpdate) Invalidate();
    }

    protected void RaiseNodesReloaded() => NodesReloaded?.Invoke(this, EventArgs.Empty);

    #endregion

    #region Hit test, painting, input

    public TreeListHitInfo CalcHitInfo(Point point) => new TreeListHitInfo(ViewInfo.GetHitTest(point));

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      LayoutChanged();
    }

    /// <summary>
    /// No grid lines, tree lines, focus frame, row indicator or footer are drawn, whatever
    /// OptionsView says. In DevExpress, ShowHorzLines, ShowVertLines, ShowIndicator and
    /// ShowSummaryFooter turn these on.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      ViewInfo.CalcViewInfo();
      var cache = new GraphicsCache(e.Graphics);
      Appearance.Empty.FillRectangle(cache, ClientRectangle);
      foreach (ColumnInfo column in ViewInfo.ColumnsInfo)
      {
        var header = new CustomDrawColumnHeaderEventArgs(cache, column.Bounds, column.Column);
        RaiseCustomDrawColumnHeader(header);
        if (!header.Handled)
        {
          ControlPaint.DrawButton(e.Graphics, column.Bounds, ButtonState.Flat);
          Appearance.HeaderPanel.DrawString(cache, column.Caption, header.CaptionRect);
        }
      }
      foreach (RowInfo row in ViewInfo.RowsInfo)
      {
        row.Appearance.FillRectangle(cache, row.Bounds);
        row.IndentInfo.Appearance.FillRectangle(cache, row.IndentInfo.Bounds);
        if (!row.ButtonBounds.IsEmpty)
        {
          e.Graphics.DrawRectangle(SystemPens.ControlDark, row.ButtonBounds);
          var b = row.ButtonBounds;
          e.Graphics.DrawLine(SystemPens.ControlText, b.Left + 2, b.Top + b.Height / 2, b.Right - 2, b.Top + b.Height / 2);
          if (!row.Node.Expanded) e.Graphics.DrawLine(SystemPens.ControlText, b.Left + b.Width / 2, b.Top + 2, b.Left + b.Width / 2, b.Bottom - 2);
        }
        if (!row.StateImageBounds.IsEmpty)
        {
          var images = new CustomDrawNodeImagesEventArgs(cache, row.Node, row.StateImageBounds, Rectangle.Empty);
          RaiseCustomDrawNodeImages(images);
          if (!images.Handled && row.Node.StateImageIndex < StateImageList.Images.Count)
            e.Graphics.DrawImage(StateImageList.Images[row.Node.StateImageIndex], row.StateImageBounds.Location);
        }
        foreach (var cell in row.Cells)
        {
          var draw = new CustomDrawNodeCellEventArgs(cache, cell.Bounds, row.Node, cell.Column, row.Appearance,
            GetNodeDisplayText(row.Node, cell.Column), row.Focused, row.Selected);
          RaiseCustomDrawNodeCell(draw);
          if (!draw.Handled) draw.Appearance.DrawString(cache, draw.CellText, cell.Bounds);
        }
      }
    }

    protected virtual void RaiseCustomDrawNodeCell(CustomDrawNodeCellEventArgs e) => CustomDrawNodeCell?.Invoke(this, e);
    protected virtual void RaiseCustomDrawColumnHeader(CustomDrawColumnHeaderEventArgs e) => CustomDrawColumnHeader?.Invoke(this, e);
    protected virtual void RaiseCustomDrawNodeImages(CustomDrawNodeImagesEventArgs e) => CustomDrawNodeImages?.Invoke(this, e);

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (CanFocus) Focus();
      var hit = CalcHitInfo(e.Location);
      if (hit.Node == null) return;
      if (hit.HitInfoType == HitInfoType.Button)
      {
        hit.Node.Expanded = !hit.Node.Expanded;
        return;
      }
      // Only Ctrl toggles a node in or out of a multi-selection, and Shift selects no range. In
      // DevExpress, Shift+click selects the nodes between the focused node and the clicked one
      // when MultiSelect is on.
      SelectNode(hit.Node, ModifierKeys == Keys.Control);
    }

    protected override void OnDoubleClick(EventArgs e)
    {
      base.OnDoubleClick(e);
      var hit = CalcHitInfo(PointToClient(MousePosition));
      if (OptionsBehavior.AllowExpandOnDblClick && hit.Node != null && hit.Node.HasChildren && hit.HitInfoType == HitInfoType.Cell)
        hit.Node.Expanded = !hit.Node.Expanded;
    }

    private void SelectNode(TreeListNode node, bool add)
    {
      if (!(add && OptionsSelection.MultiSelect)) Selection.Set(node);
      else if (Selection.Contains(node)) Selection.Remove(node);
      else Selection.Add(node);
      FocusedNode = node;
    }

    protected override bool IsInputKey(Keys keyData)
    {
      switch (keyData & Keys.KeyCode)
      {
        case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Home: case Keys.End: return true;
        default: return base.IsInputKey(keyData);
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if (e.Handled) return;
      var node = FocusedNode;
      switch (e.KeyCode)
      {
        case Keys.Down: node = GetNodeByVisibleIndex(FocusedRowIndex + 1); break;
        case Keys.Up: node = GetNodeByVisibleIndex(FocusedRowIndex - 1); break;
        case Keys.Home: node = GetNodeByVisibleIndex(0); break;
        case Keys.End: node = GetNodeByVisibleIndex(VisibleNodes.Count - 1); break;
        case Keys.Right: if (node != null && node.HasChildren) node.Expanded = true; return;
        // Left only collapses and Right only expands, so focus never moves. In DevExpress, Left on
        // a collapsed node focuses its parent, and Right on an expanded node focuses its first
        // child.
        case Keys.Left: if (node != null) node.Expanded = false; return;
        default: return;
      }
      if (node == null) return;
      SelectNode(node, false);
      e.Handled = true;
    }

    #endregion
  }

  public class TreeListData
  {
    private readonly TreeList myTreeList;
    private readonly Dictionary<int, Dictionary<object, object>> myValues = new Dictionary<int, Dictionary<object, object>>();

    public TreeListData(TreeList treeList) { myTreeList = treeList; }

    public object GetValue(int nodeId, object columnId) =>
      myValues.TryGetValue(nodeId, out var row) && row.TryGetValue(myTreeList.ColumnKey(columnId), out var value) ? value : null;

    public void SetValue(int nodeId, object columnId, object value, bool raise)
    {
      if (!myValues.TryGetValue(nodeId, out var row)) myValues[nodeId] = row = new Dictionary<object, object>();
      row[myTreeList.ColumnKey(columnId)] = value;
    }

    internal void Remove(int nodeId) => myValues.Remove(nodeId);
  }

  public class TreeListMultiSelection : ICollection
  {
    private readonly TreeList myTreeList;
    private readonly List<TreeListNode> myNodes = new List<TreeListNode>();

    public TreeListMultiSelection(TreeList treeList) { myTreeList = treeList; }

    public int Count => myNodes.Count;
    public TreeListNode this[int index] => myNodes[index];
    public bool Contains(TreeListNode node) => myNodes.Contains(node);

    public void Add(TreeListNode node)
    {
      if (node == null || myNodes.Contains(node)) return;
      myNodes.Add(node);
      myTreeList.OnSelectionChanged();
    }

    public void Remove(TreeListNode node)
    {
      if (myNodes.Remove(node)) myTreeList.OnSelectionChanged();
    }

    internal void RemoveSilently(TreeListNode node) => myNodes.Remove(node);

    public void Add(IEnumerable<TreeListNode> nodes)
    {
      var added = false;
      foreach (var node in nodes)
        if (node != null && !myNodes.Contains(node))
        {
          myNodes.Add(node);
          added = true;
        }
      if (added) myTreeList.OnSelectionChanged();
    }

    public void CopyTo(Array array, int index) => ((ICollection) myNodes).CopyTo(array, index);
    public object SyncRoot => myNodes;
    public bool IsSynchronized => false;

    public void Set(TreeListNode node)
    {
      myNodes.Clear();
      if (node != null) myNodes.Add(node);
      myTreeList.OnSelectionChanged();
    }

    public void Clear()
    {
      if (myNodes.Count == 0) return;
      myNodes.Clear();
      myTreeList.OnSelectionChanged();
    }

    public IEnumerator GetEnumerator() => myNodes.ToList().GetEnumerator();
  }

  public class TreeListHitInfo
  {
    public TreeListHitInfo(TreeListHitTest test)
    {
      HitInfoType = test.HitInfoType;
      Node = test.Node;
      Column = test.Column;
      MousePoint = test.MousePoint;
      Bounds = test.Bounds;
    }

    public HitInfoType HitInfoType { get; }
    public TreeListNode Node { get; }
    public TreeListColumn Column { get; }
    public Point MousePoint { get; }
    public Rectangle Bounds { get; }
  }

  public enum HitInfoType { None, Empty, Cell, Button, Checkbox, StateImage, SelectImage, Column, ColumnEdge, RowIndicator, Row, RowIndent }

  public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }

  public class TreeListAppearanceCollection
  {
    public AppearanceObject Empty { get; } = new AppearanceObject();
    public AppearanceObject Row { get; } = new AppearanceObject();
    public AppearanceObject FocusedRow { get; } = new AppearanceObject();
    public AppearanceObject SelectedRow { get; } = new AppearanceObject();
    public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
    public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
  }

  public class TreeListOptionsView
  {
    public bool ShowRoot { get; set; } = true;
    public bool ShowColumns { get; set; } = true;
    public bool ShowButtons { get; set; } = true;
    public bool ShowHorzLines { get; set; } = true;
    public bool ShowVertLines { get; set; } = true;
    public bool ShowIndicator { get; set; } = true;
    public bool ShowFocusedFrame { get; set; } = true;
    public bool ShowIndentAsRowStyle { get; set; }
    public bool ShowSummaryFooter { get; set; }
    public bool AutoWidth { get; set; } = true;
    public bool EnableAppearanceEvenRow { get; set; }
    public bool EnableAppearanceOddRow { get; set; }
  }

  public class TreeListOptionsSelection
  {
    public bool MultiSelect { get; set; }
    public bool EnableAppearanceFocusedCell { get; set; } = true;
    public bool EnableAppearanceFocusedRow { get; set; } = true;
    public bool UseIndicatorForSelection { get; set; } = true;
  }

  /// <summary>
  /// Of these flags the stub reads only AllowExpandOnDblClick, and the rest are kept but change
  /// nothing. In DevExpress, for example, Editable set to false stops in-place editing and
  /// DragNodes lets the user drag nodes.
  /// </summary>
  public class TreeListOptionsBehavior
  {
    public bool Editable { get; set; } = true;
    public bool AutoNodeHeight { get; set; } = true;
    public bool DragNodes { get; set; }
    public bool ResizeNodes { get; set; } = true;
    public bool CloseEditorOnLostFocus { get; set; } = true;
    public bool MoveOnEdit { get; set; } = true;
    public bool ExpandNodeOnDrag { get; set; } = true;
    public bool ShowToolTips { get; set; } = true;
    public bool AutoSelectAllInEditor { get; set; } = true;
    public bool AutoChangeParent { get; set; } = true;
    public bool SmartMouseHover { get; set; } = true;
    public bool AllowExpandOnDblClick { get; set; } = true;
    public bool KeepSelectedOnClick { get; set; }
  }
}
