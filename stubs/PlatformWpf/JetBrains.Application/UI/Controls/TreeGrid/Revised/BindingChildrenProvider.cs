// Stand-in for the IDE platform's tree grid
// (JetBrains.Application.UI.Controls.TreeGrid.Revised.BindingChildrenProvider): the rows of a tree grid are the items
// given; their children come through a WPF binding of each row.
using System.Collections;
using System.Windows.Data;

namespace JetBrains.Application.UI.Controls.TreeGrid.Revised
{
  public class BindingChildrenProvider : IChildrenProvider
  {
    private readonly IEnumerable myRoots;

    public BindingChildrenProvider(IEnumerable roots)
    {
      myRoots = roots;
    }

    public Binding ChildrenBinding { get; set; }

    public IEnumerable GetChildren(object parent)
    {
      if (parent == null) return myRoots;
      var property = ChildrenBinding?.Path?.Path;
      return property == null ? null : parent.GetType().GetProperty(property)?.GetValue(parent) as IEnumerable;
    }
  }
}
