namespace JetBrains.dotCover.Workspace.Contract.Grouping
{
  /// <summary>
  /// Whether a snapshot's coverage tree nests namespaces or lists them flat.
  /// </summary>
  public interface INamespaceGroupingConfigurator
  {
    void SetGroupingEnabled(bool enabled);
  }
}
