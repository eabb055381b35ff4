using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.dotCover.Workspace.Contract.UnitTesting
{
  /// <summary>
  /// Updates the cumulative snapshot of a solution's tests: the coverage of each test of each session.
  /// </summary>
  public interface ICumulativeSnapshotUpdater
  {
    /// <summary>
    /// Adds the raw snapshots of a run; their groups are the tests named by the map.
    /// </summary>
    Task AddDataFromRawSnapshotsAsync(IProgressId progressId, string[] rawSnapshotFiles, string sessionId,
      IReadOnlyDictionary<string, UnitTestPersistentElementId[]> snapshotGroupNamesToElementIds, bool isFinishingSession);

    /// <summary>
    /// Adds (or renews) the statements of built assemblies.
    /// </summary>
    Task AddDataFromAssembliesAsync(IProgressId progressId, string[] assemblyFiles, CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters);

    Task ApplyFiltersAsync(IProgressId progressId, CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters);

    Task RemoveSessionDataAsync(IProgressId progressId, string sessionId);

    Task RemoveElementsDataAsync(IProgressId progressId, string sessionId, UnitTestPersistentElementId[] elementIds);

    /// <summary>
    /// Drops the data of every session but the valid ones.
    /// </summary>
    Task RemoveInvalidSessionsDataAsync(IProgressId progressId, string[] validSessionIds);

    void SetIgnoreTargetFrameworksWhenMatchingModules(bool ignore);

    /// <summary>
    /// Completes when no update is queued or running.
    /// </summary>
    Task WhenIdle();
  }
}
