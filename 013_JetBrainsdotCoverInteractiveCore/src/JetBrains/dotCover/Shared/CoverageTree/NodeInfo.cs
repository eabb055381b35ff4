using JetBrains.dotCover.Workspace.Contract.CoverageTree;

namespace JetBrains.dotCover.Shared.CoverageTree
{
  /// <summary>
  /// A node of a snapshot's coverage tree as its structure gives it: the name and kind are null for a node that has
  /// none (the root of an empty snapshot).
  /// </summary>
  public class NodeInfo
  {
    public NodeInfo(CoverageNodeId id, string fullPresentableName, NodeKind kind, NodeModifier modifier, bool hasChildren)
    {
      Id = id;
      FullPresentableName = fullPresentableName;
      Kind = kind;
      Modifier = modifier;
      HasChildren = hasChildren;
    }

    public CoverageNodeId Id { get; }
    public string FullPresentableName { get; }
    public NodeKind Kind { get; }
    public NodeModifier Modifier { get; }
    public bool HasChildren { get; }

    public override string ToString() => $"{Id} {FullPresentableName} ({Kind})";
  }
}
