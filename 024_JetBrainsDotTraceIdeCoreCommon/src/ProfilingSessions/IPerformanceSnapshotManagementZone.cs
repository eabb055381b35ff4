using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Profiler.ProfilingSessions
{
  /// <summary>
  /// Keeping the sessions and snapshots of performance profiles.
  /// </summary>
  [ZoneDefinition]
  public interface IPerformanceSnapshotManagementZone : IZone
  {
  }
}
