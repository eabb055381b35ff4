using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;

namespace JetBrains.dotCover.Workspace.Contract.CoverageAnalysis
{
  /// <summary>
  /// The coverage of a snapshot's coverage tree nodes, as the workspace serves it.
  /// </summary>
  public interface ICoverageDetailsProvider
  {
    CoverageDetails GetRootDetails();

    /// <summary>
    /// The coverage of the node's children, in the order of ICoverageTreeStructureProvider.GetChildInfos.
    /// </summary>
    IEnumerable<CoverageDetails> GetChildDetails(CoverageNodeId nodeId);

    /// <summary>
    /// Raised when the coverage of nodes changed.
    /// </summary>
    WorkspaceSignalId GetDetailsChangedSignalId();
  }
}
