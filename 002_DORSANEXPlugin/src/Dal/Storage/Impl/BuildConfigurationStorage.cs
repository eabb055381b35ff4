namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  /// <summary>
  /// The in-memory stores of one build configuration; they live as long as its scope.
  /// </summary>
  public class BuildConfigurationStorage : IBuildConfigurationStorage
  {
    public IMetadataStorage MetadataStorage { get; } = new MetadataStorage();
    public ISuspicionStorage SuspicionStorage { get; } = new SuspicionStorage();
    public IIssueStorage IssueStorage { get; } = new IssueStorage();
    public IIssueHistoryStorage IssueHistoryStorage { get; } = new IssueHistoryStorage();
  }
}
