// Stand-in for the IDE platform's tree views (JetBrains.Application.UI.Controls.TreeView.ICachedPresentation): a data
// value that caches its presentation, reset once a view has presented it.
namespace JetBrains.Application.UI.Controls.TreeView
{
  public interface ICachedPresentation
  {
    void ResetCache();
  }
}
