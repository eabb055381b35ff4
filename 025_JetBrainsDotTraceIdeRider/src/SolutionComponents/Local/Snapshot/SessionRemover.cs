/*
 * Deletes a snapshot artefact after closing any tab that has it open. The result reports only
 * whether the delete succeeded.
 */
using JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot;
using JetBrains.Annotations;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot
{
  [SolutionComponent]
  public class SessionRemover : ISessionRemover
  {
    [NotNull] private readonly RiderDotTraceSnapshotManager mySnapshotManager;

    public SessionRemover([NotNull] RiderDotTraceSnapshotManager snapshotManager)
    {
      mySnapshotManager = snapshotManager;
    }
    public bool TryDeleteSnapshot(IArtefact snapshot)
    {
      // A path that is not open makes this return false without logging; that result is ignored.
      mySnapshotManager.TryCloseSnapshot(snapshot.Path);

      return snapshot.TryDeleteAndUpdateParentSession();
    }
  }
}
