// Stand-in for the IDE platform's older WPF tree grid (JetBrains.UI.TreeGrid.BindingChildrenProvider): the children of
// a row of the grid come through a WPF binding of the row. Plain: it keeps the binding.
using System.Windows.Data;

namespace JetBrains.UI.TreeGrid
{
  public class BindingChildrenProvider
  {
    public Binding ChildrenBinding { get; set; }
  }
}
