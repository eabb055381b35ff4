using System.Threading.Tasks;
using JetBrains.Application.UI.PopupLayout;

namespace JetBrains.dotCover.Workspace.Contract.CoverageTree
{
  public interface ICoverageTreeNavigationService
  {
    /// <summary>
    /// Opens the code of the node; false when it can't be found.
    /// </summary>
    Task<bool> TryLocateCoverageNodeInCodeAsync(CoverageNodeId nodeId, PopupWindowContextSource windowContext);
  }
}
