/*
 * Opens profiling snapshots as tabs in the host and closes them again. Each opened snapshot has an
 * entry in the host's OpenedSnapshots and, at the same index, an OpenedContainer holding its
 * component container and lifetime. Both lists are appended together and removed together, so an
 * index found in the host list also addresses the local list. When the host selects a path, the
 * matching container is handed to the component tracker. A close request terminates that
 * snapshot's lifetime and drops both entries.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Shell.Viewers.InstanceManager;
using JetBrains.DotTrace.DalInterface.Timeline;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.Features.Remoting.Interfaces;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents;
using JetBrains.Lifetimes;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Application.Components.Ordering;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot
{
  [SolutionComponent]
  public class RiderDotTraceSnapshotManager : IdeSnapshotActivator
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<RiderDotTraceSnapshotManager>();
    [NotNull] private readonly Lifetime myLifetime;
    [NotNull] private readonly ISnapshotComponentContainerBuilder myComponentContainerBuilder;
    [NotNull] private readonly IComponentContainer myParentComponentContainer;
    /// <summary>
    /// Parallel to myHost.OpenedSnapshots: the entry at index i belongs to the same snapshot, and
    /// GetIndex depends on that.
    /// </summary>
    private readonly List<OpenedContainer> myOpenedContainers = [];
    [NotNull] private readonly DotTraceHost myHost;

    public RiderDotTraceSnapshotManager(
      [NotNull] Lifetime lifetime,
      [NotNull] RemoteInstancesManager remoteInstancesManager,
      [NotNull] ISnapshotStatistics snapshotStatistics,
      [NotNull] ISnapshotComponentContainerBuilder componentContainerBuilder,
      [NotNull] IComponentContainer parentComponentContainer,
      RiderDotTraceHost host,
      IdeSnapshotComponentTracker snapshotComponentTracker) : base(remoteInstancesManager,
      snapshotStatistics, componentContainerBuilder)
    {
      myLifetime = lifetime;
      myComponentContainerBuilder = componentContainerBuilder;
      myParentComponentContainer = parentComponentContainer;
      myHost = host.RdHost;

      // A null path means no snapshot is selected, so the tracker is cleared. A path that is not
      // open is logged as an error and ignored.
      myHost.OpenedSnapshotPath.Advise(lifetime, path =>
      {
        if (path == null)
        {
          snapshotComponentTracker.SetNull();
          return;
        }

        var index = GetIndex(FileSystemPath.Parse(path));

        if (index < 0)
        {
          ourLogger.Error("OpenedSnapshotPath.Advise: No opened snapshot with path " + path);
          return;
        }

        var openedContainer = myOpenedContainers[index];
        snapshotComponentTracker.SetContainer(openedContainer.Container);
      });
      myHost.CloseSnapshotByPathRequest.Advise(lifetime, p => { CloseSnapshot(FileSystemPath.Parse(p)); });
      // Clears the tracker when the solution goes away, so it does not keep a container whose
      // lifetime has ended.
      lifetime.OnTermination(snapshotComponentTracker.SetNull);
    }

    protected override string GetPresentableName(IArtefact artefact) => artefact.GetApplicationName();

    protected override string GetPresentableName(FileSystemPath path) => path.Name;

    /// <summary>
    /// Reopening a snapshot that is already open only selects its existing tab instead of building
    /// a second container.
    /// </summary>
    protected override void Activate(SnapshotOpeningScenario scenario, FileSystemPath path, string presentableName)
    {
      var index = GetIndex(path);
      if (index > -1)
      {
        myHost.OpenedSnapshotPath.Value = path.FullPath;
        return;
      }

      base.Activate(scenario, path, presentableName);
    }

    /// <summary>
    /// Maps each opening scenario to a short reason string; any other scenario gets "r".
    /// </summary>
    protected override string GetOpenReason(SnapshotOpeningScenario scenario)
    {
      switch (scenario)
      {
        case SnapshotOpeningScenario.Continuous:
          return "rctr";
        case SnapshotOpeningScenario.Dialog:
          return "rd";
        case SnapshotOpeningScenario.SessionLaunch:
          return "rsl";
        default:
          return "r";
      }
    }

    protected override void BuildAndActivateSnapshotContainer(FileSystemPath path, string presentableName,
      SnapshotOpeningScenario scenario)
    {
      var openedSnapshot = new OpenedSnapshot(path.FullPath);
      // Worked example: with open "App" tabs that have indices 1 and 2, the maximum is 2, so the
      // new tab is index 3 and named "App #3". With none open, MaxSafe gives 0, the index becomes
      // 1, and the plain name is used.
      var sameNameTabIndex =
        myOpenedContainers.Where(oc => oc.PresentableName == presentableName).MaxSafe(oc => oc.SameNameTabIndex,
          0) + 1;
      openedSnapshot.TabName.Value = sameNameTabIndex == 1 ? presentableName : $"{presentableName} #{sameNameTabIndex}";

      myHost.OpenedSnapshots.Add(openedSnapshot);

      // Each snapshot gets a child lifetime of the solution's, so closing one snapshot tears down
      // only its container and subscriptions.
      var containerLifetimeDef = myLifetime.CreateSubLifetimeDefinition("Snapshot " + path);
      var containerLifetime = containerLifetimeDef.Lifetime;

      var container =
        myComponentContainerBuilder.BuildSnapshotComponentContainer(containerLifetime, path, presentableName, scenario,
          myParentComponentContainer);

      myOpenedContainers.Add(new OpenedContainer(containerLifetimeDef, container, presentableName,
        sameNameTabIndex));
      // Set after both lists have been appended, so the selection handler above can find the new
      // container by index.
      myHost.OpenedSnapshotPath.Value = path.FullPath;

      // Lets the snapshot's component override the tab title; the tab name is updated when it
      // reports a new title.
      container.Subscribe(containerLifetime, c =>
      {
        var alterTitle = c?.TryGetComponent<ISnapshotTabName>();
        alterTitle?.AlterTitle(openedSnapshot.TabName.Value, s => { openedSnapshot.TabName.Value = s; });
      });

      // Publishes the snapshot's data to the host view for as long as the container lives; a
      // missing container or component yields null.
      container.TransformSafe(c => c?.TryGetComponent<IBeSnapshotBuilder>()?.Data)
        .BindToRd(containerLifetime, openedSnapshot.View);
    }

    /// <summary>
    /// Returns false without logging when the path is not open, for callers to whom that is an
    /// expected case.
    /// </summary>
    public bool TryCloseSnapshot(FileSystemPath path)
    {
      var index = GetIndex(path);
      if (index == -1)
      {
        return false;
      }

      CloseSnapshot(index);
      return true;
    }

    /// <summary>
    /// Treats a path that is not open as an error and logs it.
    /// </summary>
    public void CloseSnapshot(FileSystemPath path)
    {
      var index = GetIndex(path);
      if (index == -1)
      {
        ourLogger.Error($"CloseSnapshot: No opened snapshot with path {path}");
        return;
      }

      CloseSnapshot(index);
    }

    /// <summary>
    /// The local entry is removed before its lifetime is terminated, and then the host entry at the
    /// same index is removed, keeping the two lists aligned.
    /// </summary>
    private void CloseSnapshot(int index)
    {
      var container = myOpenedContainers[index];
      myOpenedContainers.RemoveAt(index);

      container.LifetimeDef.Terminate();
      myHost.OpenedSnapshots.RemoveAt(index);
    }

    /// <summary>
    /// Returns -1 when no opened snapshot has that full path; only the host list is searched.
    /// </summary>
    private int GetIndex(FileSystemPath path) => myHost.OpenedSnapshots.IndexWhere(os => os.Path == path.FullPath);

    /// <summary>
    /// Holds what is needed to close a tab: the lifetime to terminate, and the name and index used
    /// to number later tabs that share its name.
    /// </summary>
    private class OpenedContainer
    {
      public readonly LifetimeDefinition LifetimeDef;
      public readonly IDataProvider<IComponentContainer> Container;
      public readonly string PresentableName;
      public readonly int SameNameTabIndex;

      public OpenedContainer(LifetimeDefinition snapshotLifetimeDef, IDataProvider<IComponentContainer> container,
        string presentableName,
        int sameNameTabIndex)
      {
        LifetimeDef = snapshotLifetimeDef;
        Container = container;
        PresentableName = presentableName;
        SameNameTabIndex = sameNameTabIndex;
      }
    }
  }
}
