namespace JetBrains.dotCover.Shared.CoverageTree
{
  /// <summary>
  /// The access of the code element a coverage tree node stands for.
  /// </summary>
  public enum NodeModifier
  {
    None,
    Public,
    Protected,
    Internal,
    Private
  }
}
