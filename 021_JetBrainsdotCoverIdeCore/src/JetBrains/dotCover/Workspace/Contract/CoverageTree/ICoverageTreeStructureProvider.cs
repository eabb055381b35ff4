using System.Collections.Generic;
using JetBrains.dotCover.Shared.CoverageTree;

namespace JetBrains.dotCover.Workspace.Contract.CoverageTree
{
  /// <summary>
  /// The structure of a snapshot's coverage tree, node by node, as the workspace serves it.
  /// </summary>
  public interface ICoverageTreeStructureProvider
  {
    NodeInfo GetRootNodeInfo();

    NodeInfo GetNodeInfo(CoverageNodeId nodeId);

    /// <summary>
    /// The children of the node, in the order they are shown.
    /// </summary>
    IEnumerable<NodeInfo> GetChildInfos(CoverageNodeId nodeId);

    /// <summary>
    /// Raised when nodes were added or removed.
    /// </summary>
    WorkspaceSignalId GetStructureChangedSignalId();
  }
}
