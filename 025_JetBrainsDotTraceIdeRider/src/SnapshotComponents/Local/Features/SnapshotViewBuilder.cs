/*
 * Assembles the snapshot view by passing the Data controls of the top methods, call tree and
 * filters panels into one BeSnapshot, exposed as Data.
 */
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Features
{
  [SnapshotComponent]
  public class SnapshotViewBuilder : IBeSnapshotBuilder
  {
    public SnapshotViewBuilder(
      RiderDotTraceTopMethods topMethods,
      RiderDotTraceCallTree callTree,
      RiderDotTraceFiltersPanel filtersPanel)
    {
      Data = new BeSnapshot(topMethods.Data, callTree.Data, filtersPanel.Data);
    }

    public JetBrains.Rider.Model.UIAutomation.BeControl Data { get; }
  }
}
