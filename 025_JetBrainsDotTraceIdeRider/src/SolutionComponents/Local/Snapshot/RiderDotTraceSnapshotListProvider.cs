/*
 * Builds the snapshot list that the host shows and keeps it in step with the profiling sessions. A
 * filter toggle picks whether the list is fed by the solution's sessions or by all sessions. Each
 * artefact of those sessions gets a generated id and becomes a list item. Adds and removes are
 * batched before they reach the view's items, and after each batch the view-to-model sort map is
 * rebuilt. The same id map backs the data rules registered under the list's name, so context-menu
 * actions can resolve an item's id back to its artefact.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Collections;
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.DotTrace.Ide.Rider.Actions;
using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.DotTrace.Ide.Rider.SnapshotsList;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Rider.Model;
using JetBrains.ReSharper.Host.Platform.Icons;
using JetBrains.Application.UI.Icons;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Units;
using JetBrains.Application.I18n;
using JetBrains.Profiler.ProfilingSessions.Sessions.DataPipes;
using JetBrains.Application.Icons;
using JetBrains.Util;
using JetBrains.Util.DataStructures;
using JetBrains.Util.Logging;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot
{
  [SolutionComponent]
  public class RiderDotTraceSnapshotListProvider
  {
    /// <summary>
    /// Used both as the view's identifier and as the key for registering data rules, so the two
    /// stay linked.
    /// </summary>
    private const string SnapshotsList = "SnapshotsList";
    /// <summary>
    /// Maps the generated item ids to artefacts; it is shared with the data rule provider so that
    /// actions can find the artefact behind a row.
    /// </summary>
    private readonly IdMap<IArtefact> myIdMap = new();
    private readonly ILogger myLogger = Logger.GetLogger<RiderDotTraceSnapshotListProvider>();
    private readonly IconHost myIconHost;
    private readonly CultureInfo myCulture = CultureInfo.CurrentCulture;
    private readonly SnapshotsView mySnapshotsView;
    /// <summary>
    /// Collects item adds and removes and flushes them to the view's Items in batches; it is
    /// assigned before the artefact view starts, because the callbacks enqueue into it.
    /// </summary>
    private GroupingEventForCollection<DotTraceSnapshotListItem> myGroupingEventForCollection;

    public RiderDotTraceSnapshotListProvider(
      Lifetime lifetime,
      RiderDotTraceHost host,
      IIdeIntegrationSolutionSettingsProvider integrationSettings,
      ISessionCollection allSnapshots,
      ISolutionSessionsProvider solutionSnapshots,
      IconHost iconHost,
      IActionDefs actionDefs,
      SolutionDataRulesProvider solutionDataRulesProvider,
      IShellLocks locks)
    {
      myIconHost = iconHost;
      mySnapshotsView = new SnapshotsView(SnapshotsList, actionDefs.GetActionId<RiderSnapshotListContextMenu>());

      host.RdHost.SnapshotsView.Value = mySnapshotsView;
      var sessions = new ListEvents<SessionData>(lifetime, "SessionsCollection");
      // The inner lifetime ends whenever the filter value changes, which tears down the previous
      // bridge, so only one source feeds sessions at a time.
      mySnapshotsView.FilterBySolution.View(lifetime,
        (optionLifetime, isFiltered) =>
        {
          if (isFiltered)
            solutionSnapshots.Sessions.BridgeInto(optionLifetime, sessions);
          else
            allSnapshots.Sessions.BridgeInto(optionLifetime, sessions);
        });

      // Binds the stored setting to the view's toggle in both directions, so a user's choice
      // persists and a saved choice sets the toggle.
      integrationSettings.FilterSnapshotsBySolution.BindTwoWayRd(lifetime, mySnapshotsView.FilterBySolution);

      // Flattens every session's artifacts into one live collection; removing a session also
      // removes its artifacts through the remove callback.
      var artefacts = sessions.SelectMany(lifetime, s => s.Artifacts);
      myGroupingEventForCollection = new GroupingEventForCollection<DotTraceSnapshotListItem>(lifetime,
        lt => locks.GroupingEvents[BeLt.Global].CreateEvent(lt, "ArtifactsToUI", 100.Milliseconds()));
      myGroupingEventForCollection.TargetCollection = mySnapshotsView.Items;
      artefacts.View(lifetime, OnArtefactAdd, OnArtefactRemove);


      // The default sort is on column 0, which is Date in the comparers below, in descending
      // order, so the newest snapshots come first.
      mySnapshotsView.SortKeys.Value = new JetBrains.Rider.Model.SortKey[]
      {
        new(0, OrderBy.Descending)
      };

      // The index of each comparer is the column number that the sort keys refer to: 0 Date, 1
      // Application, 2 SnapshotType, 3 Size. Strings are compared ordinally.
      var comparers = new[]
      {
        Comparer<DotTraceSnapshotListItem>.Create((x, y) =>
          x.Date.CompareTo(y.Date)),
        Comparer<DotTraceSnapshotListItem>.Create((x, y) =>
          string.Compare(x.Application, y.Application, StringComparison.Ordinal)),
        Comparer<DotTraceSnapshotListItem>.Create((x, y) =>
          string.Compare(x.SnapshotType, y.SnapshotType, StringComparison.Ordinal)),
        Comparer<DotTraceSnapshotListItem>.Create((x, y) => x.Size.CompareTo(y.Size))
      };

      // Rebuilds the row order after every flushed batch, so newly added items land in their
      // sorted position.
      myGroupingEventForCollection.AfterOutgoingEvent = () =>
        mySnapshotsView.ViewToModelMap.Value =
          myGroupingEventForCollection.TargetCollection.BuildViewToModelMap(mySnapshotsView.SortKeys.Value, comparers);

      // Also rebuilds the map when the user changes the sort keys, without waiting for an item
      // change.
      mySnapshotsView.SortKeys.Advise(lifetime,
        keys => mySnapshotsView.ViewToModelMap.Value =
          myGroupingEventForCollection.TargetCollection.BuildViewToModelMap(keys, comparers));

      var dataRulesProvider = new SnapshotsListDataRuleProvider(myIdMap);
      solutionDataRulesProvider.RegisterDataRuleProvider(lifetime, SnapshotsList,
        s => dataRulesProvider.GetDataRules(s));
    }


    /// <summary>
    /// The id is registered before the item is built, so the data rules can resolve the row as soon
    /// as it appears.
    /// </summary>
    private void OnArtefactAdd(IArtefact artefact)
    {
      var id = myIdMap.AddAndGenerateId(artefact);

      var item = BuildItem(id, artefact);
      myGroupingEventForCollection.EnqueueAdd(item);
    }

    private void OnArtefactRemove(IArtefact artefact)
    {
      myIdMap.RemoveByNode(artefact);
      // Items are matched by full path rather than by id, so every queued or shown item with that
      // path is removed.
      myGroupingEventForCollection.EnqueueRemoveAll((item) => artefact.Path.FullPath == item.Path);
    }

    /// <summary>
    /// Gathers the row's columns from the artefact; the raw size is kept for sorting, and the
    /// culture-formatted text is kept for display.
    /// </summary>
    private DotTraceSnapshotListItem BuildItem(string id, IArtefact artefact)
    {
      var path = artefact.Path.FullPath;
      var date = artefact.ModificationTimeUtc;
      var snapshotType = artefact.ParentSession.GetProfilingTypeString();
      var appName = artefact.GetApplicationName();
      var size = artefact.CalculateSize();
      var sizeText = FileSizeToStringConverter.Convert(size, myCulture);

      var icon = BuildIcon(artefact.ParentSession.Configuration);

      return new DotTraceSnapshotListItem(id, date, path, icon, appName, snapshotType, size, sizeText);
    }

    private IconModel BuildIcon(SessionConfiguration configuration)
    {
      return myIconHost.Transform(configuration.GetSmallAppTypeIcon());
    }
  }
}
