namespace JetBrains.DotTrace.DataStructures.CallTree
{
  /// <summary>
  /// A function of a snapshot's call tree, by its id in the snapshot.
  /// </summary>
  public readonly struct FunctionUIDm
  {
    public FunctionUIDm(int id)
    {
      Id = id;
    }

    public int Id { get; }

    public override string ToString() => "#" + Id;
  }
}
