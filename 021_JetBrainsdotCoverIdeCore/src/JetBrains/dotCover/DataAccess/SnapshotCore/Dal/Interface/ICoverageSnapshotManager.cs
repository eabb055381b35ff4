using JetBrains.Profiler.Snapshot.Interface.Storage;

namespace JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface
{
  public interface ICoverageSnapshotManager
  {
    /// <summary>
    /// Deletes the snapshot with its data; false when it can't be deleted.
    /// </summary>
    bool TryDelete(IStorageDescriptor storage);
  }
}
