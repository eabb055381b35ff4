// Stand-in for the IDE platform's WPF tree grid (JetBrains.UI.Controls.TreeGrid.Revised.TreeGridView): a list whose
// group rows can be expanded and collapsed. Plain: it keeps the expanded items.
using System.Collections.Generic;
using System.Windows.Controls;

namespace JetBrains.UI.Controls.TreeGrid.Revised
{
  public class TreeGridView : ListBox
  {
    private readonly HashSet<object> myExpanded = new HashSet<object>();

    public bool IsExpanded(object item, bool recursive) => myExpanded.Contains(item);

    public void Expand(object item, bool recursive) => myExpanded.Add(item);

    public void Collapse(object item) => myExpanded.Remove(item);
  }
}
