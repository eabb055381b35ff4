// Stand-in for the IDE platform's revised WPF tree grid (JetBrains.UI.Controls.TreeGrid.Revised.SelectionMode): how a
// row shows that it is selected.
namespace JetBrains.UI.Controls.TreeGrid.Revised
{
  public enum SelectionMode
  {
    Disabled,
    FillOnlyRow
  }
}
