// Stand-in for the IDE platform's tree-grid selection (JetBrains.UI.Controls.TreeGrid): the selected items, which tell
// when one is added.
using System;
using System.Collections.ObjectModel;

namespace JetBrains.UI.Controls.TreeGrid
{
  public class TreeGridSelection : Collection<object>
  {
    public event Action<object> Added;

    protected override void InsertItem(int index, object item)
    {
      base.InsertItem(index, item);
      Added?.Invoke(item);
    }
  }
}
