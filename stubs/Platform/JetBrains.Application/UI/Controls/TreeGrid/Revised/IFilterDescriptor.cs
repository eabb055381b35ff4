// Stand-in for the IDE platform's tree grid (JetBrains.Application.UI.Controls.TreeGrid.Revised.IFilterDescriptor):
// which rows of a tree grid are shown.
namespace JetBrains.Application.UI.Controls.TreeGrid.Revised
{
  public interface IFilterDescriptor
  {
    bool IsShown(object row);
  }
}
