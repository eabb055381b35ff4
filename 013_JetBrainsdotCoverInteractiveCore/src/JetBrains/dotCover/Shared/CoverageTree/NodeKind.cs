namespace JetBrains.dotCover.Shared.CoverageTree
{
  /// <summary>
  /// What a coverage tree node stands for (an assembly, a namespace, a type, a method, ...); nodes of a higher priority
  /// are listed first.
  /// </summary>
  public class NodeKind
  {
    public NodeKind(string name, byte priority)
    {
      Name = name;
      Priority = priority;
    }

    public string Name { get; }
    public byte Priority { get; }

    public override bool Equals(object obj) => obj is NodeKind other && other.Name == Name;
    public override int GetHashCode() => Name.GetHashCode();
    public override string ToString() => Name;
  }
}
