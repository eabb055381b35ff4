// Stand-in for the IDE platform's WPF tree grid (JetBrains.UI.Controls.TreeGrid.Revised.TreeGridView): a list whose
// rows are the items given and their children (through the children provider), in columns, with a selection. Plain: it keeps
// the columns and the provider.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.UI.Controls.TreeGrid.Revised;
using JetBrains.UI.TreeGrid.Revised;

namespace JetBrains.UI.Controls.TreeGrid.Revised
{
  public class TreeGridView : ListBox
  {
    public Collection<TreeGridColumnDefinition> ColumnDefinitions { get; } = new Collection<TreeGridColumnDefinition>();

    public IChildrenProvider ChildrenProvider { get; set; }

    public bool ShowColumnHeaders { get; set; }

    public event DependencyPropertyChangedEventHandler SelectedItemChanged;
  }
}
