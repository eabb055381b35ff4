// Stand-in for the IDE platform's WPF tree grid (JetBrains.UI.Controls.TreeGrid.Revised.TreeGridView): a list whose
// rows are the items given and their children (through the children provider), in columns, with a selection; group
// rows can be expanded and collapsed. Plain: it keeps the columns, the provider and the expanded items.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.UI.Controls.TreeGrid.Revised;
using JetBrains.UI.TreeGrid.Revised;

namespace JetBrains.UI.Controls.TreeGrid.Revised
{
  public class TreeGridView : ListBox
  {
    private readonly HashSet<object> myExpanded = new HashSet<object>();

    public Collection<TreeGridColumnDefinition> ColumnDefinitions { get; } = new Collection<TreeGridColumnDefinition>();

    public IChildrenProvider ChildrenProvider { get; set; }

    public bool ShowColumnHeaders { get; set; }

    public event DependencyPropertyChangedEventHandler SelectedItemChanged;

    public bool IsExpanded(object item, bool recursive) => myExpanded.Contains(item);

    public void Expand(object item, bool recursive) => myExpanded.Add(item);

    public void Collapse(object item) => myExpanded.Remove(item);
  }
}
