namespace JetBrains.dotCover.Workspace.Contract.CoverageTree
{
  /// <summary>
  /// A node of a snapshot's coverage tree; the value is the node id on the wire.
  /// </summary>
  public class CoverageNodeId
  {
    public CoverageNodeId(int value)
    {
      Value = value;
    }

    public int Value { get; }

    public override bool Equals(object obj) => obj is CoverageNodeId other && other.Value == Value;
    public override int GetHashCode() => Value;
    public override string ToString() => "#" + Value;
  }
}
