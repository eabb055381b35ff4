using System.Threading.Tasks;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;

namespace JetBrains.dotCover.Workspace.Contract.WorkspaceCore
{
  public enum SnapshotPersistenceMode
  {
    Temporary,
    Persistent,
    /// <summary>
    /// Kept in memory; its data files stay where the workspace host writes them.
    /// </summary>
    KeepInMemoryWithRemoteData
  }

  public interface IWorkspaceSnapshotManager
  {
    void SetSnapshotPersistenceMode(SnapshotPersistenceMode mode);

    /// <summary>
    /// Opens the cumulative snapshot of the index file, or creates a new one there; faults when the file can't be
    /// read or written.
    /// </summary>
    Task OpenOrCreateCumulativeSnapshotAsync(string indexFile, bool createNew, IProgressId progressId);
  }
}
