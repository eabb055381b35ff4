// Stand-in for the IDE front end's protocol model of the performance profiler (JetBrains.Rider.Model.DotTraceHost,
// DotTraceActiveSession, SnapshotsView, OpenedSnapshot, DotTraceSnapshotListItem; Solution.GetDotTraceHost): what the
// front end and the profiler's back end share. Working within one process: properties hold and raise their values,
// signals reach their handlers, calls reach the handler the answering side set; each notification the back end
// sends the front end (a method of the session) is fired on the session's Sent signal.
using System;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.Rider.Model
{
  public class DotTraceHost
  {
    // From the front end.
    public ISignal<DotTraceProfileRequest> ProfileRequest { get; } = new Signal<DotTraceProfileRequest>();
    public ISignal<DotTraceUnityProfileRequest> UnityProfileRequest { get; } = new Signal<DotTraceUnityProfileRequest>();
    public ISignal<DotTraceAttachRequest> AttachRequest { get; } = new Signal<DotTraceAttachRequest>();
    public RdLocalCall<Unit, List<RdProfilingCore>> UpdateProcessesListRequest { get; } = new RdLocalCall<Unit, List<RdProfilingCore>>();
    public IViewableProperty<OsAndRuntime> OsAndRuntime { get; } = new ViewableProperty<OsAndRuntime>();
    public IViewableProperty<bool> DisableProfiling { get; } = new ViewableProperty<bool>(false);
    public IViewableProperty<string> OpenedSnapshotPath { get; } = new ViewableProperty<string>();
    public ISignal<string> CloseSnapshotByPathRequest { get; } = new Signal<string>();

    /// <summary>Run or attach: what the configuration being edited is for.</summary>
    public IViewableProperty<ProfilingAction> ConfigurationAction { get; } = new ViewableProperty<ProfilingAction>(ProfilingAction.Run);

    /// <summary>The id of the configuration template the user chose.</summary>
    public IViewableProperty<string> SelectedTemplate { get; } = new ViewableProperty<string>();

    // To the front end.
    public IViewableProperty<bool> CanStartProfiling { get; } = new ViewableProperty<bool>(false);
    public IOptProperty<DotTraceActiveSession> ActiveSession { get; } = new OptProperty<DotTraceActiveSession>();
    public IViewableProperty<SnapshotsView> SnapshotsView { get; } = new ViewableProperty<SnapshotsView>();
    public IViewableList<OpenedSnapshot> OpenedSnapshots { get; } = new ViewableList<OpenedSnapshot>();
    public IViewableProperty<List<TemplateView>> ConfigurationTemplates { get; } = new ViewableProperty<List<TemplateView>>();
    public IViewableProperty<BeControl> ConfigurationEditor { get; } = new ViewableProperty<BeControl>();
    public ISignal<bool> ToolWindowActivated { get; } = new Signal<bool>();

    public void ActivateToolWindow(bool focus) => ToolWindowActivated.Fire(focus);
  }

  public class DotTraceActiveSession
  {
    public DotTraceActiveSession(string apiOrTestMessage, string snapshotsListId, string snapshotsContextMenuId)
    {
      ApiOrTestMessage = apiOrTestMessage;
      SnapshotsListId = snapshotsListId;
      SnapshotsContextMenuId = snapshotsContextMenuId;
    }

    public string ApiOrTestMessage { get; }
    public string SnapshotsListId { get; }
    public string SnapshotsContextMenuId { get; }

    // From the front end.
    public ISignal<DotTraceCoreCommand> CoreCommand { get; } = new Signal<DotTraceCoreCommand>();
    public ISignal<ProfilerCoreCommand> SessionCommand { get; } = new Signal<ProfilerCoreCommand>();
    public RdLocalCall<ProfilerCoreCommand, Unit> SendProfilerCoreCommand { get; } = new RdLocalCall<ProfilerCoreCommand, Unit>();
    public RdLocalCall<DotTraceCoreCommand, Unit> SendCoreCommand { get; } = new RdLocalCall<DotTraceCoreCommand, Unit>();
    public RdLocalCall<Unit, Unit> TerminateSession { get; } = new RdLocalCall<Unit, Unit>();

    // To the front end.
    public IViewableProperty<string> WaitingForText { get; } = new ViewableProperty<string>();
    public IList<string> ErrorMessages { get; } = new ViewableList<string>();
    public ISignal<string> OpenSnapshot { get; } = new Signal<string>();

    /// <summary>Each notification sent to the front end: its name and value.</summary>
    public ISignal<(string Name, object Value)> Sent { get; } = new Signal<(string, object)>();

    public void CoreAdded(RdProfilingCore core) => Sent.Fire((nameof(CoreAdded), core));
    public void CoreRemoved(RdDotTraceCoreRemovedState state) => Sent.Fire((nameof(CoreRemoved), state));
    public void CoreStateChanged(RdDotTraceOperationsState state) => Sent.Fire((nameof(CoreStateChanged), state));
    public void CoreMessageReceived(RdDotTraceMessage message) => Sent.Fire((nameof(CoreMessageReceived), message));
    public void SnapshotStatusChanged(RdSnapshotInProcessItem item) => Sent.Fire((nameof(SnapshotStatusChanged), item));
    public void SnapshotCreated(RdSnapshotCreated snapshot) => Sent.Fire((nameof(SnapshotCreated), snapshot));
    public void SnapshotDone(RdSnapshotDone snapshot) => Sent.Fire((nameof(SnapshotDone), snapshot));
    public void SnapshotRemoved(RdSnapshotRemoved snapshot) => Sent.Fire((nameof(SnapshotRemoved), snapshot));
    public void SessionIsFinished(bool finished) => Sent.Fire((nameof(SessionIsFinished), finished));
  }

  /// <summary>The list of saved snapshots: its rows, their sort and the solution filter.</summary>
  public class SnapshotsView
  {
    public SnapshotsView(string id, string contextMenuId)
    {
      Id = id;
      ContextMenuId = contextMenuId;
    }

    public string Id { get; }
    public string ContextMenuId { get; }
    public IViewableProperty<bool> FilterBySolution { get; } = new ViewableProperty<bool>(false);
    public IViewableList<DotTraceSnapshotListItem> Items { get; } = new ViewableList<DotTraceSnapshotListItem>();
    public IViewableProperty<SortKey[]> SortKeys { get; } = new ViewableProperty<SortKey[]>();

    /// <summary>Row i shows Items[ViewToModelMap[i]].</summary>
    public IViewableProperty<List<int>> ViewToModelMap { get; } = new ViewableProperty<List<int>>();
  }

  public class DotTraceSnapshotListItem
  {
    public DotTraceSnapshotListItem(string id, DateTime date, string path, IconModel icon, string application, string snapshotType, long size,
      string sizeText)
    {
      Id = id;
      Date = date;
      Path = path;
      Icon = icon;
      Application = application;
      SnapshotType = snapshotType;
      Size = size;
      SizeText = sizeText;
    }

    public string Id { get; }
    public DateTime Date { get; }
    public string Path { get; }
    public IconModel Icon { get; }
    public string Application { get; }
    public string SnapshotType { get; }
    public long Size { get; }
    public string SizeText { get; }

    public override string ToString() => $"{Date:u}  {Application}  {SnapshotType}  {SizeText}  {Path}";
  }

  /// <summary>A snapshot's tab.</summary>
  public class OpenedSnapshot
  {
    public OpenedSnapshot(string path)
    {
      Path = path;
    }

    public string Path { get; }
    public IViewableProperty<string> TabName { get; } = new ViewableProperty<string>();
    public IViewableProperty<BeControl> View { get; } = new ViewableProperty<BeControl>();
  }

  public static class SolutionDotTraceEx
  {
    public static DotTraceHost GetDotTraceHost(this Solution solution) => solution.GetOrCreateExtension(() => new DotTraceHost());
  }
}
