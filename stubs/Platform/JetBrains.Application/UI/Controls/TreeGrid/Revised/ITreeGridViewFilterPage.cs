// Stand-in for the IDE platform's tree grid
// (JetBrains.Application.UI.Controls.TreeGrid.Revised.ITreeGridViewFilterPage): an options page showing a tree grid
// filtered by the search.
namespace JetBrains.Application.UI.Controls.TreeGrid.Revised
{
  public interface ITreeGridViewFilterPage
  {
    IChildrenProvider ChildrenProvider { get; }

    IFilterDescriptor GetFilter();
  }
}
