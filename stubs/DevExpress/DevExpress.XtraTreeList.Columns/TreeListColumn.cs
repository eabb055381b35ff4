// Stand-in for DevExpress XtraTreeList (DevExpress.XtraTreeList.Columns): a column of the tree list and the
// collection of columns. A column keeps its caption, field name, width, place and editor.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraTreeList.Columns
{
  public class TreeListColumn
  {
    private int myVisibleIndex = -1;
    private bool myVisible;

    public TreeList TreeList { get; internal set; }
    public string Caption { get; set; } = "";
    public string FieldName { get; set; } = "";
    public int Width { get; set; } = 75;
    public int MinWidth { get; set; } = 20;
    public int AbsoluteIndex => TreeList?.Columns.IndexOf(this) ?? -1;
    public RepositoryItem ColumnEdit { get; set; }
    public SortOrder SortOrder { get; set; } = SortOrder.None;
    public ColumnOptions Options { get; set; } = ColumnOptions.CanFocus;
    public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

    /// <summary>The place among the shown columns; -1 hides the column.</summary>
    public int VisibleIndex
    {
      get => myVisible ? myVisibleIndex : -1;
      // Only this column's index is stored, and the other columns keep theirs, so two columns can
      // end up with the same VisibleIndex. In DevExpress, setting a VisibleIndex shifts the other
      // visible columns to make room.
      set
      {
        myVisible = value >= 0;
        myVisibleIndex = value;
        TreeList?.LayoutChanged();
      }
    }

    public bool Visible
    {
      get => myVisible;
      set
      {
        if (value && myVisibleIndex < 0) myVisibleIndex = TreeList?.VisibleColumnCount ?? 0;
        myVisible = value;
        TreeList?.LayoutChanged();
      }
    }
  }

  public class OptionsColumn
  {
    public bool AllowSort { get; set; } = true;
    public bool AllowFocus { get; set; } = true;
    public bool AllowSize { get; set; } = true;
    public bool ReadOnly { get; set; }
  }

  public class TreeListColumnCollection : IEnumerable
  {
    private readonly List<TreeListColumn> myColumns = new List<TreeListColumn>();

    public TreeListColumnCollection(TreeList treeList)
    {
      TreeList = treeList;
    }

    public TreeList TreeList { get; }
    public int Count => myColumns.Count;
    public TreeListColumn this[int index] => myColumns[index];
    public TreeListColumn this[string fieldName] => myColumns.FirstOrDefault(x => x.FieldName == fieldName);

    /// <summary>The kind of column this collection makes; a derived collection makes its own.</summary>
    protected virtual TreeListColumn CreateColumn() => new TreeListColumn();

    public TreeListColumn Add()
    {
      var column = CreateColumn();
      Add(column);
      return column;
    }

    public void Add(TreeListColumn column)
    {
      column.TreeList = TreeList;
      myColumns.Add(column);
      TreeList?.LayoutChanged();
    }

    public void AddRange(TreeListColumn[] columns)
    {
      foreach (var column in columns) Add(column);
    }

    public void Remove(TreeListColumn column)
    {
      myColumns.Remove(column);
      column.TreeList = null;
      TreeList?.LayoutChanged();
    }

    public void Clear()
    {
      foreach (var column in myColumns.ToArray()) Remove(column);
    }

    public int IndexOf(TreeListColumn column) => myColumns.IndexOf(column);
    public IEnumerator GetEnumerator() => myColumns.GetEnumerator();
  }
}
