// Stand-in for the IDE platform's tree grid (JetBrains.Application.UI.Controls.TreeGrid.Revised.IChildrenProvider):
// gives the rows of a tree grid and their children.
using System.Collections;

namespace JetBrains.Application.UI.Controls.TreeGrid.Revised
{
  public interface IChildrenProvider
  {
    IEnumerable GetChildren(object parent);
  }
}
