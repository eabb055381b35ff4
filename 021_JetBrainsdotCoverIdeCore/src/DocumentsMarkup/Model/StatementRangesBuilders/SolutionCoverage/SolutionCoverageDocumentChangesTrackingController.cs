/*
 * Once a solution-coverage workspace is bound, starts change tracking for that workspace's
 * lifetime and watches solution builds. For each whole-solution build, it records how much change
 * history existed before the last save at the moment the build starts. If the build succeeds, it
 * asks the tracker to forget that history, but only after the cumulative snapshot updater goes
 * idle. The forgetting runs on the cumulative-snapshot scheduler. Failed, cancelled or skipped
 * builds, and cases where the workspace can no longer be used, drop the recorded length so that
 * nothing is forgotten.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Features.SolutionBuilders;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.StatementRangesBuilders.SolutionCoverage
{
  [SolutionComponent]
  public class SolutionCoverageDocumentChangesTrackingController
  {
    public SolutionCoverageDocumentChangesTrackingController(
      Lifetime lifetime,
      ISolutionCoverageDocumentChangesTracker documentChangesTracker,
      ISolutionBuilder solutionBuilder,
      ISolutionCoverageWorkspaceController workspaceController,
      ISolutionCoverageThreading solutionCoverageThreading,
      IThreading threading)
    {
      workspaceController.BoundToWorkspace.Advise(lifetime, (workspace => {
        documentChangesTracker.StartTracking(workspace.Lifetime);
        solutionBuilder.RunningRequest.WhenNotNull(workspace.Lifetime, (buildLifetime, buildRequest) => {
          // Partial builds are ignored, so history is only trimmed after a build that covers every
          // project.
          if (!buildRequest.BuildWholeSolution)
            return;
          // This is captured when the build starts, so edits saved during the build are not
          // counted and stay in the history.
          var changesHistoryLengthToForget = documentChangesTracker.GetChangesHistoryLengthBeforeLastSave();
          buildRequest.ContinueWith(buildLifetime, request => {
            if (request.HasErrors.Value || request.HasCancelled.Value || request.Skipped.Value) {
              changesHistoryLengthToForget = null;
            }
            else {
              // This runs on the cumulative-snapshot scheduler so that the trimming is ordered
              // with the snapshot work.
              threading.Tasks.Factory.StartNew((() => {
                // The continuation waits for the updater to become idle, so the snapshot no longer
                // needs the old changes when they are dropped.
                if (!workspaceController.TryExecuteWithWorkspace((w => workspace.GetComponent<ICumulativeSnapshotUpdater>().WhenIdle().ContinueWith((t => {
                                                                documentChangesTracker.ForgetOldChanges(changesHistoryLengthToForget);
                                                                changesHistoryLengthToForget = null;
                                                              })))))
                  changesHistoryLengthToForget = null;
              }), CancellationToken.None, TaskCreationOptions.None, solutionCoverageThreading.CumulativeSnapshotTasksScheduler);
            }
          });
        });
      }));
    }
  }
}
