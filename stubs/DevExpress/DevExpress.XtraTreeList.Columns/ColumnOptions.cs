// Stand-in for DevExpress XtraTreeList (DevExpress.XtraTreeList.Columns.ColumnOptions): what a column lets the user do.
using System;

namespace DevExpress.XtraTreeList.Columns
{
  [Flags]
  public enum ColumnOptions
  {
    None = 0,
    CanEdit = 1,
    CanFocus = 2,
    CanResized = 8,
    CanFocused = 32,
    FixedWidth = 64,
    ReadOnly = 128
  }
}
