namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup
{
  /// <summary>
  /// A statement of a snapshot, or (synthetic) code typed in since, which has no coverage.
  /// </summary>
  public struct StatementId
  {
    public StatementId(int index, bool isSynthetic = false)
    {
      Index = index;
      IsSynthetic = isSynthetic;
    }

    public int Index { get; }
    public bool IsSynthetic { get; }

    public override string ToString() => (IsSynthetic ? "new#" : "#") + Index;
  }
}
