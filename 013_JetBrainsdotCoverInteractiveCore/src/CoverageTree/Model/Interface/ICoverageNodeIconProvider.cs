using JetBrains.dotCover.Shared.CoverageTree;
using JetBrains.UI.Icons;

namespace JetBrains.dotCover.Interactive.Core.CoverageTree.Model.Interface
{
  public interface ICoverageNodeIconProvider
  {
    /// <summary>
    /// The icon of a coverage tree node of the kind and access.
    /// </summary>
    IconId GetIcon(NodeKind kind, NodeModifier modifier);
  }
}
