using JetBrains.dotCover.Workspace.Contract.CoverageTree;

namespace JetBrains.dotCover.Workspace.Contract.SourceCodeMapping
{
  public interface ISourceCodeToCoverageTreeMapper
  {
    /// <summary>
    /// The node of the snapshot's coverage tree for the code, or null.
    /// </summary>
    CoverageNodeId TryFindCoverageNode(SourceCodeInfo sourceCodeInfo);
  }
}
