/*
 * Groups the four storages kept for one build configuration: metadata, suspicions, issues and
 * issue history.
 */
namespace DORSANEX.Plugin.Dal.Storage
{
  public interface IBuildConfigurationStorage
  {
    IMetadataStorage MetadataStorage { get; }
    ISuspicionStorage SuspicionStorage { get; }
    IIssueStorage IssueStorage { get; }
    IIssueHistoryStorage IssueHistoryStorage { get; }
  }
}
