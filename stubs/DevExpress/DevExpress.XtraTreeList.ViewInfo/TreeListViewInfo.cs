// Stand-in for DevExpress XtraTreeList's view info (DevExpress.XtraTreeList.ViewInfo): the layout of a tree list's
// visible part — the view rectangles, the column headers, and one row per visible node with its indent and cells —
// and the hit test over it. The layout is plain: rows one under the other, columns side by side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.ViewInfo
{
  public class TreeListViewRects
  {
    // Fields, as the callers set parts of them (e.g. ColumnPanel.Height).
    public Rectangle Window, Client, ColumnPanel, Rows, Footer, ClipRectangle;
    public int IndicatorWidth;
  }

  public class GraphicsInfo
  {
    private static readonly Bitmap ourMeasureBitmap = new Bitmap(1, 1);
    private Graphics myGraphics;

    /// <summary>A graphics to measure with, kept for the view's life.</summary>
    public Graphics Graphics => myAdded ?? myGraphics ?? (myGraphics = Graphics.FromImage(ourMeasureBitmap));
    private Graphics myAdded;
    private int myAddCount;

    public GraphicsCache Cache => new GraphicsCache(Graphics);

    /// <summary>Uses the given graphics (null: the measuring one) until the matching release.</summary>
    public void AddGraphics(Graphics graphics)
    {
      if (myAddCount++ == 0) myAdded = graphics;
    }

    public void ReleaseGraphics()
    {
      if (myAddCount > 0 && --myAddCount == 0) myAdded = null;
    }
  }

  public class IndentInfo
  {
    public Rectangle Bounds;
    public AppearanceObject Appearance { get; } = new AppearanceObject();
  }

  public class ColumnInfo
  {
    public ColumnInfo(TreeListColumn column, Rectangle bounds)
    {
      Column = column;
      Bounds = bounds;
    }

    public TreeListColumn Column { get; }
    public Rectangle Bounds;
    public string Caption => Column?.Caption;
  }

  public class CellInfo
  {
    public CellInfo(ColumnInfo column, RowInfo row)
    {
      ColumnInfo = column;
      RowInfo = row;
      Bounds = new Rectangle(column.Bounds.Left, row.Bounds.Top, column.Bounds.Width, row.Bounds.Height);
    }

    public ColumnInfo ColumnInfo { get; }
    public RowInfo RowInfo { get; }
    public TreeListColumn Column => ColumnInfo.Column;
    public Rectangle Bounds;
    public object EditorViewInfo { get; set; }
  }

  public class RowInfo : IEnumerable
  {
    public RowInfo(TreeListNode node, int visibleIndex, Rectangle bounds)
    {
      Node = node;
      VisibleIndex = visibleIndex;
      Bounds = bounds;
    }

    public TreeListNode Node { get; }
    public int VisibleIndex { get; }
    public int Level => Node.Level;
    public Rectangle Bounds;
    public Rectangle ButtonBounds;
    public Rectangle StateImageBounds;

    /// <summary>The part of the row right of the indent and state image, where the cells are.</summary>
    public Rectangle DataBounds => Cells.Count == 0 ? Bounds : Rectangle.FromLTRB(Cells[0].Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
    public List<CellInfo> Cells { get; } = new List<CellInfo>();
    public IndentInfo IndentInfo { get; } = new IndentInfo();
    public AppearanceObject Appearance { get; } = new AppearanceObject();
    public AppearanceObject PaintAppearance => Appearance;
    public bool Selected => Node.Selected;
    public bool Focused => Node.Focused;

    public CellInfo this[TreeListColumn column] => Cells.FirstOrDefault(x => x.Column == column);
    public IEnumerator GetEnumerator() => Cells.GetEnumerator();
  }

  public class RowsInfo : IEnumerable
  {
    public List<RowInfo> Rows { get; } = new List<RowInfo>();

    /// <summary>The row of a node, or null when the node is not among the visible rows.</summary>
    public RowInfo this[TreeListNode node] => Rows.FirstOrDefault(x => x.Node == node);
    public RowInfo this[int index] => Rows[index];
    public int Count => Rows.Count;
    public IEnumerator GetEnumerator() => Rows.GetEnumerator();
  }

  public class ColumnsInfo : IEnumerable
  {
    public List<ColumnInfo> Columns { get; } = new List<ColumnInfo>();
    public ColumnInfo this[TreeListColumn column] => Columns.FirstOrDefault(x => x.Column == column);
    public ColumnInfo this[int index] => Columns[index];
    public int Count => Columns.Count;
    public IEnumerator GetEnumerator() => Columns.GetEnumerator();
  }

  public class TreeListHitTest
  {
    public HitInfoType HitInfoType { get; set; } = HitInfoType.None;
    public TreeListNode Node { get; set; }
    public TreeListColumn Column { get; set; }
    public CellInfo CellInfo { get; set; }
    public RowInfo RowInfo { get; set; }
    public Point MousePoint { get; set; }
    public Rectangle Bounds { get; set; }
  }

  public class TreeListViewInfo
  {
    public TreeListViewInfo(TreeList treeList)
    {
      TreeList = treeList;
    }

    public TreeList TreeList { get; }
    public GraphicsInfo GInfo { get; } = new GraphicsInfo();
    public TreeListViewRects ViewRects { get; } = new TreeListViewRects();
    public RowsInfo RowsInfo { get; private set; } = new RowsInfo();
    public ColumnsInfo ColumnsInfo { get; private set; } = new ColumnsInfo();
    public bool IsValid { get; set; }
    public Size BorderSize => TreeList.BorderStyle == BorderStyles.NoBorder ? Size.Empty : new Size(2, 2);
    public int ColumnTotalWidth { get; private set; }

    public virtual int ColumnPanelHeight => TreeList.OptionsView.ShowColumns ? TreeList.Font.Height + 6 : 0;
    public virtual int FooterPanelHeight => TreeList.OptionsView.ShowSummaryFooter ? TreeList.Font.Height + 6 : 0;

    protected void CalcColumnTotalWidth()
    {
      ColumnTotalWidth = TreeList.VisibleColumns.Sum(x => x.Width);
    }

    protected virtual Rectangle CalcClientRect(Rectangle window)
    {
      var border = BorderSize;
      return new Rectangle(window.X + border.Width / 2, window.Y + border.Height / 2,
        Math.Max(0, window.Width - border.Width), Math.Max(0, window.Height - border.Height));
    }

    protected virtual Rectangle CalcClipRect(Rectangle client) => client;

    /// <summary>The window, client, column-panel and footer rectangles.</summary>
    protected virtual void CalcViewRects()
    {
      CalcColumnTotalWidth();
      ViewRects.Window = new Rectangle(Point.Empty, TreeList.ClientSize);
      ViewRects.Client = CalcClientRect(ViewRects.Window);
      ViewRects.ColumnPanel = ViewRects.Client;
      ViewRects.ColumnPanel.Height = ColumnPanelHeight;
      ViewRects.Footer = ViewRects.Client;
      ViewRects.Footer.Y = ViewRects.Client.Bottom - FooterPanelHeight;
      ViewRects.Footer.Height = FooterPanelHeight;
      ViewRects.ClipRectangle = CalcClipRect(ViewRects.Client);
      ViewRects.IndicatorWidth = TreeList.OptionsView.ShowIndicator ? TreeList.IndicatorWidth : 0;
    }

    public virtual CellInfo CreateCellInfo(ColumnInfo column, RowInfo row) => new CellInfo(column, row);

    /// <summary>Lays out the headers and the rows from the top visible node down to the footer.</summary>
    public virtual void CalcViewInfo()
    {
      CalcViewRects();
      var client = ViewRects.Client;
      var rowsTop = ViewRects.ColumnPanel.Bottom;
      ViewRects.Rows = Rectangle.FromLTRB(client.Left, rowsTop, client.Right, Math.Max(rowsTop, ViewRects.Footer.Top));

      var columns = new ColumnsInfo();
      // IndicatorWidth is worked out in CalcViewRects, but no room is left for it: columns and
      // rows start at the client's left edge. In DevExpress, the row indicator column sits there
      // when ShowIndicator is on.
      var x = client.Left - TreeList.LeftCoord;
      var visibleColumns = TreeList.VisibleColumns.ToList();
      for (var i = 0; i < visibleColumns.Count; i++)
      {
        var width = visibleColumns[i].Width;
        // AutoWidth only widens the last column to reach the right edge and never shrinks any
        // column. DevExpress instead scales all visible columns so that together they fit the
        // client width.
        if (TreeList.OptionsView.AutoWidth && i == visibleColumns.Count - 1) width = Math.Max(width, client.Right - x);
        columns.Columns.Add(new ColumnInfo(visibleColumns[i], new Rectangle(x, ViewRects.ColumnPanel.Top, width, ViewRects.ColumnPanel.Height)));
        x += width;
      }
      ColumnsInfo = columns;

      var rows = new RowsInfo();
      var y = rowsTop;
      var visible = TreeList.VisibleNodes;
      for (var index = Math.Max(0, TreeList.TopVisibleNodeIndex); index < visible.Count && y < ViewRects.Rows.Bottom; index++)
      {
        var node = visible[index];
        var row = new RowInfo(node, index, new Rectangle(client.Left, y, Math.Max(client.Width, x - client.Left), TreeList.GetRowHeight(node)));
        var indent = TreeList.TreeLevelWidth * (node.Level + (TreeList.OptionsView.ShowRoot ? 1 : 0));
        row.IndentInfo.Bounds = new Rectangle(client.Left - TreeList.LeftCoord, y, indent, row.Bounds.Height);
        if (TreeList.OptionsView.ShowButtons && node.HasChildren && (TreeList.OptionsView.ShowRoot || node.Level > 0))
          row.ButtonBounds = new Rectangle(row.IndentInfo.Bounds.Right - TreeList.TreeLevelWidth + 4, y + (row.Bounds.Height - 9) / 2, 9, 9);
        var stateWidth = TreeList.StateImageList != null && node.StateImageIndex >= 0 ? TreeList.StateImageList.ImageSize.Width : 0;
        row.StateImageBounds = stateWidth > 0 ? new Rectangle(row.IndentInfo.Bounds.Right, y, stateWidth, row.Bounds.Height) : Rectangle.Empty;
        foreach (ColumnInfo column in columns)
        {
          var cell = CreateCellInfo(column, row);
          if (column == columns.Columns[0])
            cell.Bounds = Rectangle.FromLTRB(Math.Min(cell.Bounds.Right, row.IndentInfo.Bounds.Right + stateWidth), cell.Bounds.Top, cell.Bounds.Right, cell.Bounds.Bottom);
          row.Cells.Add(cell);
        }
        row.Appearance.Assign(TreeList.Appearance.Row);
        UpdateRowPaintAppearance(row);
        rows.Rows.Add(row);
        y += row.Bounds.Height;
      }
      RowsInfo = rows;
      IsValid = true;
    }

    /// <summary>Sets the row's paint colours from its selection and focus.</summary>
    public virtual void UpdateRowPaintAppearance(RowInfo ri)
    {
      var appearance = TreeList.Appearance;
      // A focused row is painted with SelectedRow or HideSelectionRow, and Appearance.FocusedRow
      // is never used. DevExpress paints the focused row with its FocusedRow appearance.
      if (ri.Selected || (ri.Focused && TreeList.OptionsSelection.EnableAppearanceFocusedRow))
        ri.Appearance.Assign(TreeList.ContainsFocus ? appearance.SelectedRow : appearance.HideSelectionRow);
      ri.IndentInfo.Appearance.Assign(appearance.Row);
    }

    public virtual TreeListHitTest GetHitTest(Point point)
    {
      if (!IsValid) CalcViewInfo();
      var result = new TreeListHitTest {MousePoint = point};
      if (!ViewRects.Client.Contains(point)) return result;
      result.HitInfoType = HitInfoType.Empty;
      // Any point in a header counts as the column, and ColumnEdge is never returned, unlike
      // DevExpress, which reports the edge near a header's border for resizing.
      foreach (ColumnInfo column in ColumnsInfo)
        if (column.Bounds.Contains(point))
        {
          result.HitInfoType = HitInfoType.Column;
          result.Column = column.Column;
          result.Bounds = column.Bounds;
          return result;
        }
      foreach (RowInfo row in RowsInfo)
      {
        if (point.Y < row.Bounds.Top || point.Y >= row.Bounds.Bottom) continue;
        result.RowInfo = row;
        result.Node = row.Node;
        result.Bounds = row.Bounds;
        // A hit on the state image is reported as Checkbox, unlike DevExpress, which reports
        // StateImage there and keeps Checkbox for node check boxes.
        if (!row.ButtonBounds.IsEmpty && row.ButtonBounds.Contains(point)) result.HitInfoType = HitInfoType.Button;
        else if (!row.StateImageBounds.IsEmpty && row.StateImageBounds.Contains(point)) result.HitInfoType = HitInfoType.Checkbox;
        else if (point.X < row.IndentInfo.Bounds.Right) result.HitInfoType = HitInfoType.RowIndent;
        else
        {
          result.HitInfoType = HitInfoType.Row;
          foreach (var cell in row.Cells)
            if (cell.Bounds.Contains(point))
            {
              result.HitInfoType = HitInfoType.Cell;
              result.CellInfo = cell;
              result.Column = cell.Column;
              result.Bounds = cell.Bounds;
            }
        }
        return result;
      }
      return result;
    }
  }
}
