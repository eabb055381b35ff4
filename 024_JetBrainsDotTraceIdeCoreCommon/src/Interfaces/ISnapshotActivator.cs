using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Core.Common.Interfaces
{
  /// <summary>Opens snapshots in the IDE.</summary>
  public interface ISnapshotActivator
  {
    void Activate(FileSystemPath snapshotPath, SnapshotOpeningScenario scenario);

    void Activate(IArtefact artefact, SnapshotOpeningScenario scenario);
  }

  /// <summary>Deletes a saved snapshot.</summary>
  public interface ISessionRemover
  {
    /// <summary>False when the snapshot can't be deleted.</summary>
    bool TryDeleteSnapshot(IArtefact snapshot);
  }
}
