/*
 * Translates profiler session events into calls on the Rider front-end model,
 * DotTraceActiveSession. BeforeProfilingStarted must run first, because it creates the connection
 * manager, the selected-core container and the download events, all bound to the profiler
 * lifetime. It wires their events, the session commands and the log messages to the handlers
 * below, and starts a one-second timer. The handlers turn core added, removed and state changes,
 * snapshot creation, download and completion into Rd* model objects, many of them queued through
 * ShellRdDispatcher. mySessionData is shared by the handlers to compose application names, and
 * myIdMap must be bound before a snapshot with an artefact completes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Units;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Core.ProcessEnvironment;
using JetBrains.Profiler.PdbSupport;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.ProfilingSessions;
using JetBrains.Profiler.ProfilingSessions.Core;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.ProfilingInstance;
using JetBrains.ReSharper.Host.Features.Components;
using JetBrains.Util;
using JetBrains.Util.Extension;
using JetBrains.Profiler.Snapshot;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Rider.Model;
using JetBrains.Util.dataStructures;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider
{
  public partial class RiderProfilingController : ICustomProfilingViewer
  {
    private readonly ILogger myLogger = Logger.GetLogger<RiderProfilingController>();
    /// <summary>
    /// These four stay null until BeforeProfilingStarted assigns them, so no handler may run before
    /// it.
    /// </summary>
    private ConnectionsManager myConnections;
    private SelectedCoreContainer myCurrentCore;
    private SnapshotsDownloadEvents myOperations;
    private SessionData mySessionData;
    private readonly LogKeeper myLogKeeper;
    private readonly IThreading myThreading;
    private readonly DotTraceActiveSession mySession;
    private readonly ICurrentSessionController mySessionController;
    private readonly ShellRdDispatcher myDispatcher;
    private IHostProfileSubscription myHostProfileSubscription;
    /// <summary>
    /// Gives artefacts the string ids sent to the front end in RdSnapshotDone; it is assigned by
    /// BindDataruleArtefactsTo.
    /// </summary>
    private JetBrains.IDE.UI.Extensions.Properties.IdMap<IArtefact> myIdMap;
    private bool IsDetachPossible { get; set; }
    private bool IsKillPossible { get; set; }
    public RiderProfilingController(DotTraceActiveSession session, ICurrentSessionController sessionController, LogKeeper logKeeper,
      IThreading threading, ShellRdDispatcher dispatcher)
    {
      myThreading = threading;
      mySession = session;
      mySessionController = sessionController;
      myLogKeeper = logKeeper;
      myDispatcher = dispatcher;
    }

    /// <summary>
    /// Required before OnSnapshotDone delivers an artefact, because OnSnapshotDoneImpl calls
    /// AddAndGenerateId on this map.
    /// </summary>
    public void BindDataruleArtefactsTo(JetBrains.IDE.UI.Extensions.Properties.IdMap<IArtefact> map)
    {
      myIdMap = map;
    }

    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription)
    {
      //      Create the new connection manager 
      myConnections = new ConnectionsManager(profilerLt, myThreading, hostProfileSubscription);

      //      Connection manager events
      myConnections.ConnectionAdded += core => OnCoreAdded(core as IMeasureCoreHostProfile);
      // The connection manager's state events use the default analyzeStatesSwitch = true, while
      // the selected-core container passes false. As a result, SnapshotCreated and the artificial
      // drop are raised only from the manager's event, not a second time for the watched core.
      myConnections.CoreStateChanged +=
        (core, state, newState) => OnCoreStateChanged(core as IMeasureCoreHostProfile, state, newState);
      myConnections.ConnectionRemoved += core => OnCoreRemoved(core as IMeasureCoreHostProfile);

      // The pair carries the finished artefact and session info whose ProcessId is later mapped
      // back to a core guid.
      mySessionController.SnapshotDone.Advise(profilerLt, pair => OnSnapshotDone(pair.First, pair.Second.ProcessId));
      // Each new session replaces the cached data used for application names.
      mySessionController.SessionCreated.Advise(profilerLt, data => mySessionData = data);

      //      Create selected core container, that is currently selected core to watch
      myCurrentCore = new SelectedCoreContainer(myConnections, myThreading);

      //      Selected core container events
      myCurrentCore.CurrentCoreStateChanged += (core, state, newState) => OnCoreStateChanged(core as IMeasureCoreHostProfile, state, newState, false);

      //      Command events
      mySession.CoreCommand.Advise(profilerLt, command => OnCoreCommandSelectDrop(command.Command, command.CoreId)); //helm command from top gutter
      // Session-wide commands carry no core id; the null makes OnCoreCommandSelectDrop act on
      // every active core.
      mySession.SessionCommand.Advise(profilerLt, command => OnCoreCommandSelectDrop(command, null)); //rest commands from gutter

      // Ending the profiler lifetime tells the front end the session is finished. OnCoreRemoved
      // can also reach OnSessionFinished when all cores are disconnected.
      profilerLt.OnTermination(OnSessionFinished);

      // Download events take the subscription directly rather than going through the connection
      // manager.
      myOperations = new SnapshotsDownloadEvents(profilerLt, hostProfileSubscription);

      myOperations.SnapshotStarted += core => OnSnapshotDownloadStarted(core as IMeasureCoreHostProfile);
      myOperations.SnapshotFinished += core => OnSnapshotDownloadFinished(core as IMeasureCoreHostProfile);
      myOperations.SnapshotStateChanged += (core, progress) => OnSnapshotDownloadProgress(core as IMeasureCoreHostProfile, progress);

      // Subscribed with += and not with the lifetime, so these handlers stay attached. The IsAlive
      // check turns them into no-ops once the profiler lifetime ends.
      myLogKeeper.MessageAdded += info =>
      {
        if (profilerLt.IsAlive)
          mySession.CoreMessageReceived(new RdDotTraceMessage(info.ProcessId,
            info.Message, info.Severity == AlertSeverity.Error));
      };
      // This second handler adds every message to ErrorMessages, whatever its severity; the first
      // handler passes an error flag only for AlertSeverity.Error.
      myLogKeeper.MessageAdded += info =>
      {
        if (profilerLt.IsAlive)
          mySession.ErrorMessages.Add(info.Message);
      };
      
      //      set actual close ways
      IsDetachPossible = hostProfileSubscription.SupportedCoreCloseWays.Contains(CoreCloseWay.NotifyExit);
      // IsKillPossible is fixed here, while IsDetachPossible is recomputed each time a core is
      // added.
      IsKillPossible = hostProfileSubscription.SupportedCoreCloseWays.Contains(CoreCloseWay.StopByTerminate);
      myHostProfileSubscription = hostProfileSubscription;

      // Ticks every second until profilerLt ends, refreshing the status of each active core.
      TimerUtil.CreateTimer(profilerLt, TimeSpan.FromSeconds(1), UpdateSnapshotDuration).Start();
    }
    private void OnSessionFinished()
    {
      myLogger.Info("--Controller--: Firing an event [SessionIsFinished]");
      // Exceptions thrown by the front-end call are caught and logged by CatchSilent, so they do
      // not escape the dispatcher queue.
      myDispatcher.Queue(() => myLogger.CatchSilent(() => mySession.SessionIsFinished(true)));
    }

    /// <summary>
    /// Behaves exactly like a session-wide DropSnapshot command with no core id.
    /// </summary>
    public void EmulateCloseProfilerCommand()
    {
      myLogger.Info("--Controller--: Entered en emulation mode for DROP command");
      OnCoreCommandSelectDrop(ProfilerCoreCommand.DropSnapshot, null);
    }

    private void OnSnapshotDownloadStarted(IMeasureCoreHostProfile core)
    {
      myLogger.Info($"++Controller++: Firing an event OnSnapshotDownloadStarted (state={core.MeasureState.Value}) for core {core.ProfileeProcessInfo.Executable}");
      // Status "F" is sent with an empty string and 0. The download-finished handler sends "D" and
      // the timer sends "P" in the same shape.
      myDispatcher.Queue(() => mySession.SnapshotStatusChanged(new
        RdSnapshotInProcessItem(core.CoreIdentity.CoreGuid.ToString(), "F", string.Empty, 0)));
    }

    private void OnSnapshotDownloadProgress(IMeasureCoreHostProfile core, double progress)
    {
      // Progress values are only logged; nothing reaches the front end.
      myLogger.Info($"  Controller TODO: Fire an event OnSnapshotDownloadProgress (state={core.MeasureState.Value}) for core {core.ProfileeProcessInfo.Executable}");
    }

    private void OnSnapshotDownloadFinished(IMeasureCoreHostProfile core)
    {
      myLogger.Info($"--Controller--: Firing an event OnSnapshotDownloadFinished (state={core.MeasureState.Value}) for core {core.ProfileeProcessInfo.Executable}");
      myDispatcher.Queue(() => mySession.SnapshotStatusChanged(new RdSnapshotInProcessItem(core.CoreIdentity.CoreGuid.ToString(), "D", string.Empty, 0)));
    }

    private void OnCoreAdded(IMeasureCoreHostProfile core)
    {
      myLogger.Info("--Controller--: Firing an event OnCoreAdded for core " + core.ProfileeProcessInfo.Executable);
      //      There was ConfigureForFresh() method before, however we actually don't need to do anything there.
      //      Let's try just to extract promised read of DetachNotificationSupported and Notify csChanging of CanClose property via calling mv.UpdateOnStateChanged every OnStateChanged event
      IsDetachPossible = myHostProfileSubscription.SupportedCoreCloseWays.Contains(CoreCloseWay.NotifyExit);
      // SessionCreated may not have fired yet, so the controller's current Data is used. If that
      // is null too, the plain process name is used.
      if (mySessionData == null)
      {
        mySessionData = mySessionController.Data;
      }
      var adapter = new ConnectionInfoAdapter(core);
      var presentableAppName = ComposePresentableAppName(adapter);
      // The two trailing fields are sent empty.
      mySession.CoreAdded(new RdProfilingCore(presentableAppName, adapter.CommandLine, adapter.PId, adapter.ProfilerGuid, string.Empty, string.Empty));
    }

    private void OnCoreRemoved(IMeasureCoreHostProfile core)
    {
      myLogger.Info("--Controller--: Firing an event OnCoreRemoved for process PID " + core.ProfileeProcessInfo.ProcessId);
      //      Put here that there is no any connection with core
      myLogger.CatchSilent(() =>
      {
        // If the removed core is the watched one, a SnapshotDone with no file, artefact id or size
        // is sent first, so the front end gets a completion for it.
        if (myCurrentCore.IsActiveCore(core.CoreIdentity))
        {
          OnSnapshotDoneImpl(mySession, core.CoreIdentity.CoreGuid.ToString());
        }

        mySession.CoreRemoved(new RdDotTraceCoreRemovedState(core.ProfileeProcessInfo.ProcessId));

        //      Detect if everything was removed from the list and close sub-process
        if (myConnections.AllCoresStates(states => states.Equals(MeasureCoreHostProfileStates.Disconnected)))
        {
          // Reached only when every remaining core is Disconnected.
          myLogger.Info("--Controller--: It is possible to stop service due to cores states in [OnCoreRemoved]");
          OnSessionFinished();
        }
      });
    }

    /// <summary>
    /// Chooses the operations state sent to the front end. ProfilingApi and Error both give (false,
    /// false, false, true, true). Otherwise the first two flags are !stateWriting and stateWriting,
    /// except when Profiling or Writing moves to Snapshotted or Disconnected, which gives false,
    /// false. Example: Profiling to Writing gives (false, true, detach, kill, false), and then
    /// SnapshotCreated fires. Writing to Snapshotted gives (false, false, detach, kill, false).
    /// </summary>
    private void OnCoreStateChanged(IMeasureCoreHostProfile core, MeasureCoreHostProfileStates oldState, MeasureCoreHostProfileStates newState, bool analyzeStatesSwitch = true)
    {
      myLogger.Info("--Controller--: Firing an event " + newState + " (was " + oldState + ")");
      var stateWriting = newState.Equals(MeasureCoreHostProfileStates.Writing);
      RdDotTraceOperationsState ops;
      if (newState.Equals(MeasureCoreHostProfileStates.ProfilingApi))
      {
        myLogger.Info("--Controller--: Running under the ProfilingAPI ");
        ops = new RdDotTraceOperationsState(false, false, false, true, true, core.ProfileeProcessInfo.ProcessId);
      }
      else if (newState.Equals(MeasureCoreHostProfileStates.Error))
      {
        myLogger.Info("--Controller--: Critical error detected for the core ");
        ops = new RdDotTraceOperationsState(false, false, false, true, true, core.ProfileeProcessInfo.ProcessId);
        //      In case of application drops while writing snapshot or error, then fire SnapshotDropped event //P.S. Error case cannot be verified, it always uses database and destroy all of information properly.
        if (analyzeStatesSwitch)
        {
          // An error reached straight from Writing is treated as a dropped snapshot for that core,
          // only on the connection-manager path.
          if (oldState.Equals(MeasureCoreHostProfileStates.Writing)) //Core drops when profiler was writing snapshot
          {
            myLogger.Info("--Controller--: Firing an artificial event SnapshotDropped");
            OnCoreCommandSelectDrop(ProfilerCoreCommand.DropSnapshot, core.CoreIdentity.CoreGuid.ToString());
          }
        }
      }
      else
      {
        // Detach needs both session-wide support and the core's own ability to close by
        // NotifyExit.
        var detachPossible = IsDetachPossible && core.CanClose(CoreCloseWay.NotifyExit);
        if (oldState.Equals(MeasureCoreHostProfileStates.Profiling) ||
            oldState.Equals(MeasureCoreHostProfileStates.Writing))
        {
          if (newState.Equals(MeasureCoreHostProfileStates.Snapshotted) ||
              newState.Equals(MeasureCoreHostProfileStates.Disconnected))
          {
            ops = new RdDotTraceOperationsState(false, false, detachPossible, IsKillPossible, false, core.ProfileeProcessInfo.ProcessId);
          }
          else
          {
            //Else it is profiling. It can be switched to writing state performed.
            ops = new RdDotTraceOperationsState(!stateWriting, stateWriting, detachPossible, IsKillPossible, false,
              core.ProfileeProcessInfo.ProcessId);
          }
        }
        else
        {
          ops = new RdDotTraceOperationsState(!stateWriting, stateWriting, detachPossible, IsKillPossible, false,
            core.ProfileeProcessInfo.ProcessId);
        }
      }

      // The state is sent synchronously on the calling thread, not through the dispatcher queue.
      myLogger.CatchSilent(() => mySession.CoreStateChanged(ops));
      //      The core has finished profiling - Snapshot is ready to download
      if (analyzeStatesSwitch && !oldState.Equals(newState) && stateWriting)
      {
        // Fires only on a real transition into Writing, from the connection-manager event path.
        myLogger.Info("++Controller++: Firing an event SnapshotCreated");
        // The executable's file name without its extension is used as the process name.
        var exeName = FileSystemPath.TryParse(core.ProfileeProcessInfo.Executable).NameWithoutExtension;
        var presentableAppName = ComposePresentableAppName(exeName, core.ProfileeProcessInfo.CommandLine);
        var coreId = core.CoreIdentity.CoreGuid.ToString();
        // The creation time is recorded in UTC.
        var snapshotCreated = new RdSnapshotCreated(coreId, DateTime.Now.ToUniversalTime(), presentableAppName);
        myLogger.CatchSilent(() => mySession.SnapshotCreated(snapshotCreated));
      }
    }

    private void OnSnapshotDone(Artefact artefact, int processId)
    {
      // Snapshots from processes with no known core guid are ignored.
      var coreId = myConnections.GetCoreGuid(processId);
      if (coreId != null)
      {
        // The size is read from the file at the artefact path and formatted for the current
        // culture.
        var fileLength = SnapshotUtil.GetLength(NullProgressIndicator.Create(), artefact.Path);
        var size = FileSizeToStringConverter.Convert(fileLength, CultureInfo.CurrentCulture);
        OnSnapshotDoneImpl(mySession, coreId.Value.ToString(), artefact.Path, artefact, size);
      }
    }

    /// <summary>
    /// When called from OnCoreRemoved with only a coreId, the file path, artefact id and size all
    /// go out as empty strings.
    /// </summary>
    private void OnSnapshotDoneImpl(DotTraceActiveSession session, string coreId, FileSystemPath indexFile = null, Artefact artefact = null, string size = "")
    {
      //      This procedure is fired when Profiler process totally finished and we didn't recieve SnapshotDone message from cores. We try to find sbin file name.
      var snapshotFile = indexFile != null ? indexFile.FullPath : string.Empty;
      myLogger.Info($"++Controller++: Firing an event SnapshotDone with file [{snapshotFile}]");
      // Needs myIdMap whenever artefact is not null.
      var artefactId = artefact != null ? myIdMap.AddAndGenerateId(artefact) : string.Empty;
      myDispatcher.Queue(() => session.SnapshotDone(
        new RdSnapshotDone(artefactId, coreId, snapshotFile, size)));
    }

    private void OnCoreCommandSelectDrop(ProfilerCoreCommand command, string coreId)
    {
      // FinishAll is handled the same way as DropSnapshot; any other command is ignored.
      if (command == ProfilerCoreCommand.DropSnapshot || command == ProfilerCoreCommand.FinishAll)
      {
        myLogger.Info($"--Controller--: Firing an event SnapshotRemoved on DROP for {(coreId != null ? $"process: coreId = {coreId}" : "ALL processes (session command)")}");
        if (coreId != null)
        {
          // A single core is queued through the dispatcher, while the all-cores branch below calls
          // SnapshotRemoved directly on the current thread.
          myDispatcher.Queue(() => mySession.SnapshotRemoved(new RdSnapshotRemoved(coreId)));
        }
        else
        {
          // The temporary lifetime ends the ToSink subscription as soon as the current process
          // list has been read.
          Lifetime.Using(lt =>
          {
            var cores = myCurrentCore.Processes.ToSink(lt).Value;
            foreach (var process in cores)
            {

              if (myCurrentCore.IsActiveCore(process))

              {
                mySession.SnapshotRemoved(new RdSnapshotRemoved(process.Core.CoreIdentity.CoreGuid.ToString()));
              }
            }
          });
        }
      }
    }

    private void UpdateSnapshotDuration()
    {

      // On each timer tick, every active core is marked "P" again, as long as any connection
      // exists.
      if (myCurrentCore.HaveAnyConnection)
      {
        foreach (var process in myCurrentCore.Processes.GetValue())
        {
          if (myCurrentCore.IsActiveCore(process))
          {
            mySession.SnapshotStatusChanged(new
              RdSnapshotInProcessItem(process.Core.CoreIdentity.CoreGuid.ToString(), "P",
                string.Empty, 0));
          }
        }
      }
    }

    private string ComposePresentableAppName(ConnectionInfoAdapter info)
    {
      return ComposePresentableAppName(info.ProcessName, info.CommandLine);
    }
    /// <summary>
    /// Without session data, the raw process name is shown.
    /// </summary>
    private string ComposePresentableAppName(string processName, string cmdLine)
    {
      return mySessionData != null
        ? ArtefactExtensions.GetApplicationName(processName, mySessionData, cmdLine)
        : processName;
    }
  }
}
