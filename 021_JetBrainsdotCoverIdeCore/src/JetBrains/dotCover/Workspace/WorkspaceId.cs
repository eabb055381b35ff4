namespace JetBrains.dotCover.Workspace
{
  /// <summary>
  /// A workspace's component that names it; the front end knows the workspace by this name.
  /// </summary>
  public class WorkspaceId
  {
    public WorkspaceId(string value)
    {
      Value = value;
    }

    public string Value { get; }

    public override bool Equals(object obj) => obj is WorkspaceId other && other.Value == Value;
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value;
  }
}
