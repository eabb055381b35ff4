using JetBrains.Application;
using JetBrains.dotCover.Interactive.Core.CoverageTree.Model.Interface;
using JetBrains.dotCover.Shared.CoverageTree;
using JetBrains.UI.Icons;

namespace JetBrains.dotCover.Interactive.Core.CoverageTree.Model
{
  /// <summary>
  /// One icon per node kind, with the access as its variant ("CoverageNode.Method.Private"); a node of no particular
  /// access gets the kind's icon.
  /// </summary>
  [ShellComponent]
  public class CoverageNodeIconProvider : ICoverageNodeIconProvider
  {
    public IconId GetIcon(NodeKind kind, NodeModifier modifier) =>
      new NamedIconId("CoverageNode." + kind.Name + (modifier == NodeModifier.None ? "" : "." + modifier));
  }
}
