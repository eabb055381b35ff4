/*
 * Turns a coverage snapshot container into the Rd snapshot model that the Rider frontend reads.
 * CreateRiderSnapshot wires two parts. The first is the coverage tree, whose root, children and
 * has-children requests are answered lazily on free-threaded tasks from the container's structure
 * and details providers, with change signals and navigation passed between model and container.
 * The second is the configuration, whose highlighting and namespace-flattening flags are bound to
 * the container's state. Everything is tied to the snapshot lifetime, so once it ends the bindings
 * stop and later root or children requests cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Interactive.Core.CoverageTree.Model.Interface;
using JetBrains.dotCover.Interactive.Core.PresentationState.Model.Interface;
using JetBrains.dotCover.Ide.Core.Highlighting.Model.Interface;
using JetBrains.dotCover.Shared.CoverageTree;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.CoverageAnalysis;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.ProjectModel;
using JetBrains.Rd.Tasks;
using JetBrains.Rider.Model;
using JetBrains.ReSharper.Host.Features.Services;
using JetBrains.ReSharper.Host.Platform.Icons;
using JetBrains.UI.Icons;
using JetBrains.Util;
using JetBrains.Lifetimes;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util.Threading;

namespace JetBrains.dotCover.RiderPlugin.Backend.Workspaces
{
  [SolutionComponent]
  class RiderCoverageSnapshotFactory
  {
    private readonly ICoverageNodeIconProvider myCoverageNodeIconProvider;

    private readonly IconHost myIconHost;

    private readonly IShellLocks myShellLocks;

    public RiderCoverageSnapshotFactory(
      ICoverageNodeIconProvider coverageNodeIconProvider,
      IconHost iconHost,
      IShellLocks shellLocks)
    {
      myCoverageNodeIconProvider = coverageNodeIconProvider;
      myIconHost = iconHost;
      myShellLocks = shellLocks;
    }

    public RdDotCoverSnapshot CreateRiderSnapshot(Lifetime snapshotLifetime, ILightContainer snapshotContainer)
    {
      var riderSnapshot = new RdDotCoverSnapshot();

      BindRiderCoverageTreeToContainer(snapshotLifetime, riderSnapshot.CoverageTree, snapshotContainer);
      BindRiderConfigurationToContainer(snapshotLifetime, riderSnapshot.Configuration, snapshotContainer);

      return riderSnapshot;
    }

    private void BindRiderCoverageTreeToContainer(Lifetime lifetime, RdDotCoverCoverageTreeViewModel riderCoverageTree, ILightContainer snapshotContainer)
    {
      var coverageTreeStructureProvider = snapshotContainer.GetComponent<ICoverageTreeStructureProvider>();
      var coverageDetailsProvider = snapshotContainer.GetComponent<ICoverageDetailsProvider>();

      var workspaceSignalReceiver = snapshotContainer.GetComponent<IWorkspaceSignalReceiver>();
      var coverageTreeNavigationService = snapshotContainer.GetComponent<ICoverageTreeNavigationService>();


      // One synchronized lifetime guards all three tree callbacks, so each provider call runs only
      // if the snapshot lifetime has not ended. That lifetime may end on any thread.
      var synchronizedContainerLifetime = new SynchronizedLifetime(lifetime, SynchronizedLifetime.TerminationThreadAffinity.Any);

      // Each request runs as a task on a free thread under the request's own lifetime lt. If the
      // snapshot has ended, ExecuteIfNotTerminated yields null and the task fails with
      // OperationCanceledException instead of returning no root.
      riderCoverageTree.GetRoot.Set((lt, u) =>
        myShellLocks.Tasks.StartNew(lt, Scheduling.FreeThreaded, () =>
        {
          var riderCoverageNode = synchronizedContainerLifetime.ExecuteIfNotTerminated(()
            => CreateRiderCoverageNode(coverageTreeStructureProvider.GetRootNodeInfo(), coverageDetailsProvider.GetRootDetails()));
          return riderCoverageNode ?? throw new OperationCanceledException();
        }));

      riderCoverageTree.HasChildren.Set((lt, nodeId) =>
        myShellLocks.Tasks.StartNew(lt, Scheduling.FreeThreaded, () =>
        {
          return synchronizedContainerLifetime.ExecuteIfNotTerminated(() =>
            coverageTreeStructureProvider.GetNodeInfo(new CoverageNodeId(nodeId)).HasChildren);
        }));

      riderCoverageTree.GetChildren.Set((lt, nodeId) =>
        myShellLocks.Tasks.StartNew(lt, Scheduling.FreeThreaded, () =>
        {
          var riderCoverageNodes = synchronizedContainerLifetime.ExecuteIfNotTerminated(() =>
          {
            var coverageNodeId = new CoverageNodeId(nodeId);
            // Infos and details are fetched separately and paired by index i. If their counts
            // differ, for example 3 infos but 2 details, an empty list is returned rather than
            // pairing wrong entries or reading past the details list.
            var childNodes = coverageTreeStructureProvider.GetChildInfos(coverageNodeId).ToList();
            var childCoverageDetails = coverageDetailsProvider.GetChildDetails(coverageNodeId).ToList();

            return childNodes.Count != childCoverageDetails.Count
              ? new List<RdDotCoverCoverageNode>()
              : childNodes.Select((childNodeInfo, i) => CreateRiderCoverageNode(childNodeInfo, childCoverageDetails[i])).ToList();
          });

          return riderCoverageNodes ?? throw new OperationCanceledException();
        }));

      // Provider change signals are forwarded through the workspace signal receiver to the model's
      // TreeStructureChanged and TreeDataChanged while the snapshot lifetime lasts.
      coverageTreeStructureProvider.GetStructureChangedSignalId().Advise(
        lifetime,
        workspaceSignalReceiver,
        riderCoverageTree.TreeStructureChanged);

      coverageDetailsProvider.GetDetailsChangedSignalId().Advise(
        lifetime,
        workspaceSignalReceiver,
        riderCoverageTree.TreeDataChanged);

      // Navigation requests carry a raw node id, which is wrapped back into CoverageNodeId. Popups
      // use a context stub centered on the main window.
      riderCoverageTree.Navigate.Advise(lifetime,
        nodeIdValue => coverageTreeNavigationService.TryLocateCoverageNodeInCodeAsync(new CoverageNodeId(nodeIdValue),
          new PopupWindowContextSource(lt => RiderMainWindowCenteredPopupWindowContextStub.Instance)));
    }

    private RdDotCoverCoverageNode CreateRiderCoverageNode(NodeInfo coverageNodeInfo, CoverageDetails coverageDetails)
    {
      // A node missing either its full name or its kind gets an empty name. An empty name then
      // means no icon, and a missing kind gives priority 0 via default(byte).
      var presentableName = coverageNodeInfo.FullPresentableName == null || coverageNodeInfo.Kind == null
        ? string.Empty
        : coverageNodeInfo.FullPresentableName;

      var iconId = StringUtil.IsNullOrEmpty(presentableName)
        ? null as IconId
        : myCoverageNodeIconProvider.GetIcon(coverageNodeInfo.Kind, coverageNodeInfo.Modifier);
      var icon = myIconHost.Transform(iconId);

      // The uncovered count is derived as total minus covered statements; for example, 10 total
      // with 7 covered gives 3.
      return new RdDotCoverCoverageNode(
        coverageNodeInfo.Id.Value,
        presentableName,
        icon,
        coverageDetails.CoveragePercent,
        coverageDetails.TotalStatements,
        coverageDetails.TotalStatements - coverageDetails.CoveredStatements,
        coverageNodeInfo.Kind?.Priority ?? default(byte));
    }

    private void BindRiderConfigurationToContainer(Lifetime lifetime, RdDotCoverSnapshotConfigurationViewModel riderConfiguration, ILightContainer snapshotContainer)
    {
      // The free-threaded binder lives as long as the snapshot. Each Bind links a container state
      // property to the matching frontend model property under a debug name.
      var binder = new RdFreeThreadedBinder(lifetime, myShellLocks, "RiderCoverageSnapshotFactory.ConfigurationBinder");
      var snapshotHighlightingState = snapshotContainer.GetComponent<ISnapshotHighlightingState>();
      binder.Bind(snapshotHighlightingState.HighlightingEnabled, riderConfiguration.HighlightingEnabled, "RiderCoverageSnapshotFactory.HighlightingEnabled");
      var snapshotPresentationState = snapshotContainer.GetComponent<ISnapshotPresentationState>();
      binder.Bind(snapshotPresentationState.FlattenNamespaces, riderConfiguration.FlattenNamespaces, "RiderCoverageSnapshotFactory.FlattenNamespaces");
    }
  }
}
