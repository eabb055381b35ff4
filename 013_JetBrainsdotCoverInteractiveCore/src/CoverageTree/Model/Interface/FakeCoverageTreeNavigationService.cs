/*
 * Provides a navigation service whose lookup ignores the node and window context and returns a
 * task holding false, so locating a coverage node in code is reported as unsuccessful.
 */
namespace JetBrains.dotCover.Interactive.Core.CoverageTree.Model.Interface
{
  using Application.UI.PopupLayout;
  using Application.Threading.Tasks;
  using System.Threading.Tasks;
  using Workspace;
  using Workspace.Contract.CoverageTree;

  [SnapshotClientModelComponent]
  public class FakeCoverageTreeNavigationService : ICoverageTreeNavigationService
  {
    public Task<bool> TryLocateCoverageNodeInCodeAsync(
      CoverageNodeId nodeId,
      PopupWindowContextSource windowContext)
    {
      return TaskEx.FromResult(false);
    }
  }
}
