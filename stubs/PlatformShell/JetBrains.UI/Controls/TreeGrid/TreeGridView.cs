// Stand-in for the IDE platform's WPF tree grid (JetBrains.UI.Controls.TreeGrid.TreeGridView): an items control that
// keeps its items source, children provider and selection. Plain: it is not shown (Mono has no WPF).
using System.Windows;
using System.Windows.Controls;

namespace JetBrains.UI.Controls.TreeGrid
{
  public class TreeGridView : ItemsControl
  {
    public TreeGridSelection SelectedItems { get; } = new TreeGridSelection();

    public object SelectedItem
    {
      get => SelectedItems.Count > 0 ? SelectedItems[0] : null;
      set
      {
        SelectedItems.Clear();
        if (value != null) SelectedItems.Add(value);
      }
    }

    public object FocusedItem { get; set; }

    public JetBrains.UI.TreeGrid.BindingChildrenProvider ChildrenProvider { get; set; }
  }
}
