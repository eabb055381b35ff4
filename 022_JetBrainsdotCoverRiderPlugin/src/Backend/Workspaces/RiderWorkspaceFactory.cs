/*
 * Creates the Rd workspace model for one dotCover workspace and keeps its Snapshot property in
 * step with the workspace's snapshot container. Whenever a container appears, a snapshot model is
 * built for it, and when that container's lifetime ends the property is reset to null.
 */
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.ProjectModel;
using JetBrains.Rider.Model;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.RiderPlugin.Backend.Workspaces
{
  [SolutionComponent]
  class RiderWorkspaceFactory
  {
    private readonly RiderCoverageSnapshotFactory myRiderCoverageSnapshotFactory;

    public RiderWorkspaceFactory(RiderCoverageSnapshotFactory riderCoverageSnapshotFactory)
    {
      myRiderCoverageSnapshotFactory = riderCoverageSnapshotFactory;
    }

    public RdDotCoverWorkspace CreateRiderWorkspace(Lifetime workspaceLifetime, IWorkspace workspace)
    {
      var riderWorkspace = new RdDotCoverWorkspace();

      workspace.SnapshotContainer.WhenNotNull(workspaceLifetime, (snapshotLifetime, snapshotContainer) =>
      {
        riderWorkspace.Snapshot.Value = myRiderCoverageSnapshotFactory.CreateRiderSnapshot(snapshotLifetime, snapshotContainer);
        snapshotLifetime.OnTermination(() => riderWorkspace.Snapshot.Value = null);
      });

      return riderWorkspace;
    }
  }
}
