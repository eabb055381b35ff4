using JetBrains.Common.Util.DataPipes;

namespace JetBrains.DotTrace.Ide.Core.Common.Interfaces
{
  /// <summary>The profiler's settings of the open solution.</summary>
  public interface IIdeIntegrationSolutionSettingsProvider
  {
    /// <summary>Whether the snapshot list shows only the snapshots of the solution's programs.</summary>
    IDataController<bool> FilterSnapshotsBySolution { get; }
  }
}
