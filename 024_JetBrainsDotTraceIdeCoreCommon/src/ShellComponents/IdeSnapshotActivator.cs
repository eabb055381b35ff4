using JetBrains.Common.Util.Shell.Viewers.InstanceManager;
using JetBrains.DotTrace.Features.Remoting.Interfaces;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents
{
  /// <summary>
  /// Opens snapshots in the IDE: each under its presentable name, counted by the reason it was opened for; a
  /// snapshot that a viewer of another process has open is left to it. A host builds the snapshot's container and
  /// shows it.
  /// </summary>
  public abstract class IdeSnapshotActivator : ISnapshotActivator
  {
    private readonly RemoteInstancesManager myRemoteInstancesManager;
    private readonly ISnapshotStatistics mySnapshotStatistics;

    protected IdeSnapshotActivator(RemoteInstancesManager remoteInstancesManager, ISnapshotStatistics snapshotStatistics,
      ISnapshotComponentContainerBuilder componentContainerBuilder)
    {
      myRemoteInstancesManager = remoteInstancesManager;
      mySnapshotStatistics = snapshotStatistics;
    }

    public void Activate(FileSystemPath snapshotPath, SnapshotOpeningScenario scenario) =>
      Activate(scenario, snapshotPath, GetPresentableName(snapshotPath));

    public void Activate(IArtefact artefact, SnapshotOpeningScenario scenario) =>
      Activate(scenario, artefact.Path, GetPresentableName(artefact));

    protected abstract string GetPresentableName(IArtefact artefact);

    protected abstract string GetPresentableName(FileSystemPath path);

    protected virtual void Activate(SnapshotOpeningScenario scenario, FileSystemPath path, string presentableName)
    {
      if (myRemoteInstancesManager.IsOpenedElsewhere(path))
        return;
      mySnapshotStatistics.SnapshotOpened(GetOpenReason(scenario));
      BuildAndActivateSnapshotContainer(path, presentableName, scenario);
    }

    /// <summary>The short code the statistics record for the scenario.</summary>
    protected abstract string GetOpenReason(SnapshotOpeningScenario scenario);

    protected abstract void BuildAndActivateSnapshotContainer(FileSystemPath path, string presentableName, SnapshotOpeningScenario scenario);
  }
}
