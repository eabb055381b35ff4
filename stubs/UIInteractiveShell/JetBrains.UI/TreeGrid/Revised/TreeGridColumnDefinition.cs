// Stand-in for the IDE platform's revised tree-grid column (JetBrains.UI.TreeGrid.Revised.TreeGridColumnDefinition):
// keeps its header, cell template, minimum width and expander switch.
using System.Windows;

namespace JetBrains.UI.TreeGrid.Revised
{
  public class TreeGridColumnDefinition
  {
    public object Header { get; set; }

    public DataTemplate CellTemplate { get; set; }

    public GridLength MinWidth { get; set; }

    public bool HasExpander { get; set; }
  }
}
