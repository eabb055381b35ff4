/*
 * Starts dotTrace profiling sessions from Rider, either for a directly launched profile
 * configuration or for unit-test runs, and connects each session to the Rider protocol host. Both
 * StartNewSession overloads create a session folder and tracker, build the profiling viewers
 * through Build, and hand them to the profiling instance factory. ProfilingStarting clears the
 * host's CanStartProfiling flag for a lifetime, and ProfilingStarted publishes the session as the
 * host's active one. RegisterSolutionDependencies must run first: it sets the current host and
 * snapshot activator that the unit-test path and snapshot opening read, and resets them when its
 * lifetime ends. Failures while starting are logged and reported, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Util;
using JetBrains.Common.Util.Shell.Actions;
using JetBrains.DotTrace.Common.Dal.Interface.Snapshots;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.DataStructures.resources;
using JetBrains.DotTrace.Ide.Core.Common.ArtefactLoading;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestRunner;
using JetBrains.DotTrace.Ide.Rider.Actions;
using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Argument;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.ProfilingSessions.ShellComponents.Sessions;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.ProfilingInstance;
using JetBrains.Rd.Tasks;
using JetBrains.ReSharper.Host.Features.Components;
using JetBrains.Rider.Model;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local
{
  [ShellComponent]
  public class RiderSessionLauncher : IUnitTestSessionLauncher
  {
    /// <summary>
    /// Used both as the snapshot-list id of every DotTraceActiveSession and as the data-rule
    /// provider id in BindToLifetime, so the two registrations refer to the same list.
    /// </summary>
    public const string ControllerSnapshotsId = "ControllerSnapshotList";

    [NotNull] private readonly DotTraceSessionProfilingViewers myDotTraceSessionViewers;
    private readonly ProfilingInstanceFactory myProfilingInstanceFactory;
    [NotNull] private readonly ISessionErrorsHandler myErrorsHandler;
    [NotNull] private readonly ListOfFilesToPreventConnecting myListOfFilesToPreventConnecting;
    [NotNull] private readonly IThreading myThreading;
    [NotNull] private readonly CurrentSessionTrackerBuilder myCurrentSessionTrackerBuilder;
    [NotNull] private readonly ShellRdDispatcher myDispatcher;
    [NotNull] private readonly IActionDefs myActionDefs;
    private readonly RiderControllerDatarulesProvider myDatarulesController;
    /// <summary>
    /// Holds one lifetime per active session. Next in ProfilingStarted ends the previous session's
    /// snapshot subscription and data rules before binding new ones, and TerminateCurrent runs when
    /// the host is unregistered.
    /// </summary>
    private readonly SequentialLifetimes myActiveSessionLifetime;
    /// <summary>
    /// Set and cleared only by RegisterSolutionDependencies; it is null outside a registered
    /// solution lifetime.
    /// </summary>
    private ISnapshotActivator myCurrentSnapshotActivator;
    /// <summary>
    /// Read by the unit-test launch path, which expects a host to have been registered beforehand.
    /// </summary>
    private RiderDotTraceHost myCurrentHost;

    public RiderSessionLauncher(Lifetime lifetime,
      [NotNull] DotTraceSessionProfilingViewers dotTraceSessionViewers,
      [NotNull] ProfilingInstanceFactory profilingInstanceFactory,
      [NotNull] ISessionErrorsHandler errorsHandler,
      [NotNull] ListOfFilesToPreventConnecting listOfFilesToPreventConnecting,
      [NotNull] IThreading threading,
      [NotNull] CurrentSessionTrackerBuilder currentSessionTrackerBuilder,
      [NotNull] ShellRdDispatcher dispatcher,
      [NotNull] IActionDefs actionDefs,
      [NotNull] ShellDataRulesProvider dataRules)
    {
      myDotTraceSessionViewers = dotTraceSessionViewers ?? throw new ArgumentNullException(nameof(dotTraceSessionViewers));
      myProfilingInstanceFactory = profilingInstanceFactory ?? throw new ArgumentNullException(nameof(profilingInstanceFactory));
      myErrorsHandler = errorsHandler ?? throw new ArgumentNullException(nameof(errorsHandler));
      myListOfFilesToPreventConnecting = listOfFilesToPreventConnecting ?? throw new ArgumentNullException(nameof(listOfFilesToPreventConnecting));
      myThreading = threading ?? throw new ArgumentNullException(nameof(threading));
      myCurrentSessionTrackerBuilder = currentSessionTrackerBuilder ?? throw new ArgumentNullException(nameof(currentSessionTrackerBuilder));
      myDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
      myActionDefs = actionDefs;
      // Session lifetimes are nested in the component lifetime, so any active one also ends when
      // this shell component ends.
      myActiveSessionLifetime = new SequentialLifetimes(lifetime);
      myDatarulesController = new RiderControllerDatarulesProvider(dataRules);
    }

    /// <summary>
    /// Launches a directly configured profile on the given host. The results handler's lifetime is
    /// created here but is tied to the profiling lifetime only when the controller reports that
    /// lifetime ready. At that same moment the host is marked busy.
    /// </summary>
    public void StartNewSession(ProfileConfiguration configuration, [NotNull] RiderDotTraceHost host)
    {
      var sessionFolder = myDotTraceSessionViewers.CreateSessionFolder();
      var sessionController = myCurrentSessionTrackerBuilder.Build(sessionFolder);
      var coreEventsControlled = new CoreEventsControlled(sessionController, configuration);
      var session = new RiderControllerActiveSession(UIResources.ProfilingApiMessage, myActionDefs);
      // Shows a runtime-specific waiting text until the profiled process connects.
      session.Source.WaitingForText.Value = GetWaitingForText(configuration);
      // Ends together with the profiling lifetime, through the callback below, which tears down
      // the results handler built on it.
      var sessionDataHandlerLifetimeDefinition = Lifetime.Define();
      var sessionDataHandler = BuildSessionDataHandler(sessionDataHandlerLifetimeDefinition.Lifetime, coreEventsControlled);
      var viewers = Build(session, sessionFolder: sessionFolder, sessionController: coreEventsControlled, sessionDataHandler,
        onProfilingLifetimeReady: lt =>
        {
          lt.OnTermination(sessionDataHandlerLifetimeDefinition);
          this.ProfilingStarting(host, lt);
        });
      // Build is an iterator, so its setup, including the command bindings, runs only when AsArray
      // enumerates it inside this call. If StartProfile throws, the session is never published as
      // active and the message goes to the errors handler.
      try
      {
        myProfilingInstanceFactory.StartProfile(configuration, viewers.AsArray());
        ProfilingStarted(host, session);
      }
      catch (Exception e)
      {
        Logger.LogExceptionSilently(e);
        myErrorsHandler.FailedProfile(e.Message);
      }
    }

    /// <summary>
    /// Creates the controllers that observe one profiling run and wraps each one as a viewer for
    /// the profiling factory. Frontend commands on the session are routed to the cores controller,
    /// and ending the session lifetime queues CloseTargetApplication to the cores.
    /// </summary>
    private IEnumerable<ICustomProfilingViewer> Build([NotNull] RiderControllerActiveSession session,
      FileSystemPath sessionFolder, [NotNull] ICurrentSessionController sessionController,
      [CanBeNull] IProfilerResultsHandler sessionDataHandler, [CanBeNull] Action<Lifetime> onProfilingLifetimeReady)
    {
      var lifetime = session.Lifetime;
      // The log keeper is shared: it is passed to the Rider controller and is also yielded as a
      // viewer of its own.
      var logKeeper = new LogKeeper(session.Lifetime);
      var coresController = new MeasureProfilerCoresController();
      var riderController = new RiderProfilingController(session.Source, sessionController, logKeeper, myThreading, myDispatcher) {ProfilingLifetimeReady = onProfilingLifetimeReady};
      lifetime.OnTermination(() => coresController.ExecuteOrQueueCommand(ToCoreCommand(ProfilerCoreCommand.CloseTargetApplication)));

      // Profiler-level commands are translated and go through OnSessionCommandIssued without a
      // core id. SendCoreCommand instead targets the core whose id comes with the command.
      session.Source.SendProfilerCoreCommand.Set(command =>
      {
        OnSessionCommandIssued(coresController, riderController, ToCoreCommand(command));
      });
      session.Source.SendCoreCommand.Set(command => coresController.ExecuteOrQueueCommand(ToCoreCommand(command.Command), command.CoreId));

      // Artefacts reported by the controller are recorded in the launcher-wide id map, which the
      // data-rule provider later reads to resolve snapshot ids.
      riderController.BindDataruleArtefactsTo(myDatarulesController.ArtefactMap);

      yield return riderController.ToProfilingInstance(new ApiController());
      yield return riderController.ToProfilingInstance(new PerformanceLogsController(myThreading, sessionFolder));
      yield return riderController.ToProfilingInstance(new SessionDataHandler(myThreading, sessionController, sessionDataHandler));
      yield return riderController.ToProfilingInstance(logKeeper);
      yield return riderController.ToProfilingInstance(new ListOfFilesToPreventConnectingController(myListOfFilesToPreventConnecting));
      yield return riderController.ToProfilingInstance(new DisposableController(coresController));
    }

    /// <summary>
    /// Maps frontend commands one-to-one onto core commands; the two disconnect commands become
    /// CloseProfiler and ForceCloseProfiler. Any value not listed throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static MeasureCoreCommand ToCoreCommand(ProfilerCoreCommand command)
    {
      switch (command)
      {
        case ProfilerCoreCommand.ApiConnect:
          return MeasureCoreCommand.ApiConnect;
        case ProfilerCoreCommand.ApiDisconnect:
          return MeasureCoreCommand.CloseProfiler;
        case ProfilerCoreCommand.ApiForceDisconnect:
          return MeasureCoreCommand.ForceCloseProfiler;
        case ProfilerCoreCommand.ApiPause:
          return MeasureCoreCommand.ApiPause;
        case ProfilerCoreCommand.ApiResume:
          return MeasureCoreCommand.ApiResume;
        case ProfilerCoreCommand.ApiKill:
          return MeasureCoreCommand.ApiKill;
        case ProfilerCoreCommand.ApiRefresh:
          return MeasureCoreCommand.ApiRefresh;
        case ProfilerCoreCommand.CloseTargetApplication:
          return MeasureCoreCommand.CloseTargetApplication;
        default:
          throw new ArgumentOutOfRangeException(nameof(command), command, null);
      }
    }

    /// <summary>
    /// For CloseTargetApplication, the Rider controller first acts as if a close-profiler command
    /// had arrived, and the command is still sent to the cores afterwards. Every other command goes
    /// straight to the cores.
    /// </summary>
    private void OnSessionCommandIssued(MeasureProfilerCoresController coresController, RiderProfilingController riderController, MeasureCoreCommand command)
    {
      if (command == MeasureCoreCommand.CloseTargetApplication)
        riderController.EmulateCloseProfilerCommand();

      coresController.ExecuteOrQueueCommand(command);
    }

    /// <summary>
    /// Binds the solution's host and snapshot activator to this shell component for the given
    /// lifetime. Registering while a host is already set throws. A null host is ignored, and then
    /// the snapshot activator is not set either.
    /// </summary>
    public void RegisterSolutionDependencies(Lifetime lifetime, RiderDotTraceHost host, ISnapshotActivator snapshotActivator)
    {
      if (myCurrentHost != null)
      {
        // very likely to happen with current SolutionScope component
        throw new InvalidOperationException("Host already registered");
      }

      if (host == null)
      {
        return;
      }

      // Bracket runs the first action immediately and the second when the lifetime terminates. On
      // termination the host's start flag is cleared, its active session is reset, the current
      // session lifetime ends, and the field returns to null.
      lifetime.Bracket(
        () =>
        {
          myCurrentHost = host;
          host.RdHost.CanStartProfiling.Value = true;
        },
        () =>
        {
          myCurrentHost.RdHost.CanStartProfiling.Value = false;
          myCurrentHost.RdHost.ActiveSession.Value = null;
          myActiveSessionLifetime.TerminateCurrent();
          myCurrentHost = null;
        }
      );
      lifetime.Bracket(
        () => myCurrentSnapshotActivator = snapshotActivator,
        () => myCurrentSnapshotActivator = null);
    }

    /// <summary>
    /// Prepares a unit-test profiling session and returns a launcher that the test runner calls
    /// with the configuration. The host is marked busy for subLifetime right away, before any
    /// configuration is known. Profiling itself starts only when the returned delegate is invoked.
    /// </summary>
    public UnitTestProfileSession StartNewSession(Lifetime launchLifetime)
    {
      var sessionFolder = myDotTraceSessionViewers.CreateSessionFolder();
      var sessionController = myCurrentSessionTrackerBuilder.Build(sessionFolder);
      // subLifetime ends with launchLifetime and bounds the busy flag, the results handler and the
      // cleanup registered once profiling starts.
      var subLifetime = launchLifetime.CreateSubLifetime("StartNewSession");
      var currentSessionController = new LifetimeControlled(launchLifetime, sessionController);
      var session = new RiderControllerActiveSession(UIResources.ProfilingTestsMessage, myActionDefs);
      var sessionDataHandler = BuildSessionDataHandler(subLifetime, currentSessionController);
      // done here to avoid race conditions with canStartProfiling flag
      ProfilingStarting(myCurrentHost, subLifetime);
      return new UnitTestProfileSession(
        configuration => StartUnitTestsProfiling(subLifetime, session, configuration, sessionFolder, currentSessionController, sessionDataHandler,
          () => { ProfilingStarted(myCurrentHost, session); })
      );
    }

    /// <summary>
    /// Shared by both launch paths. It wraps the session controller into a results handler that
    /// lives as long as the given lifetime.
    /// </summary>
    private IProfilerResultsHandler BuildSessionDataHandler(Lifetime lifetime, ICurrentSessionController sessionController)
    {
      var profileInstanceOptions = new ProfileInstanceOptions();
      // For tests always open a snapshot on process termination
      profileInstanceOptions.AutoOpenAnyProcess();
      return myDotTraceSessionViewers.SessionController(
        lifetime,
        profileInstanceOptions,
        sessionController,
        artefact =>
          myThreading.ExecuteOrQueue("OpenSnapshot",
            () => { })
      );
    }

    /// <summary>
    /// Runs once the test runner supplies a configuration. It passes no profiling-lifetime callback
    /// because StartNewSession has already marked the host busy. On success, the end of
    /// parentLifetime activates the host's tool window and kills every core of the instance; on
    /// failure the error is logged and reported, and null is returned.
    /// </summary>
    [CanBeNull]
    private IMeasureProfilingInstance StartUnitTestsProfiling(Lifetime parentLifetime,
      [NotNull] RiderControllerActiveSession session,
      ProfileConfiguration configuration, FileSystemPath sessionFolder,
      [NotNull] LifetimeControlled sessionController,
      [CanBeNull] IProfilerResultsHandler sessionDataHandler, [NotNull] Action profilingStarted)
    {
      // The configuration is recorded on the controller only here, because the unit-test session
      // is created before the configuration is known.
      sessionController.SetProfileConfiguration(configuration);
      session.Source.WaitingForText.Value = GetWaitingForText(configuration);
      var viewers = Build(session, sessionFolder, sessionController, sessionDataHandler, onProfilingLifetimeReady: null);
      try
      {
        var profilingInstance = myProfilingInstanceFactory.StartProfile(configuration, viewers.AsArray());
        profilingStarted();
        parentLifetime.OnTermination(() => { myCurrentHost.RdHost.ActivateToolWindow(true); });
        parentLifetime.OnTermination(() => { profilingInstance.KillAllCores(); });
        return profilingInstance;
      }
      catch (Exception e)
      {
        Logger.LogExceptionSilently(e);
        myErrorsHandler.FailedProfile(e.Message);
        return null;
      }
    }

    /// <summary>
    /// Clears CanStartProfiling now and restores it to true when the lifetime ends. Example: on a
    /// direct launch the flag drops when the profiling lifetime becomes ready and returns to true
    /// when that run ends.
    /// </summary>
    private void ProfilingStarting(RiderDotTraceHost host, Lifetime lifetime)
      => lifetime.Bracket(() => host.RdHost.CanStartProfiling.Value = false, () => host.RdHost.CanStartProfiling.Value = true);

    // hack: Rider doesn't accept OpenSnapshot event if it arrives fast 
    // same session - instant open
    // different session - open on press Start
    // first time - open on press Start
    private void ProfilingStarted(RiderDotTraceHost host, RiderControllerActiveSession session)
    {
      // Starting again for the session that is already active changes nothing, so its existing
      // subscription is kept. Otherwise the previous session lifetime ends and the new session's
      // OpenSnapshot paths are parsed and passed to the current activator, or skipped when none is
      // registered. Data rules are bound to that same lifetime, and only then is the session
      // published as active.
      if (host.RdHost.ActiveSession.Maybe.ValueOrDefault == session.Source)
        return;
      myActiveSessionLifetime.Next(lt =>
      {
        session.Source.OpenSnapshot.Advise(lt, path => myCurrentSnapshotActivator?.Activate(FileSystemPath.Parse(path),
          SnapshotOpeningScenario.EventLog));
        myDatarulesController.BindToLifetime(lt);
      });
      host.RdHost.ActiveSession.Value = session.Source;
    }

    /// <summary>
    /// Web configurations get their own text. Otherwise the runtime name chosen by argument type is
    /// formatted into a shared template, with .NET Framework as the fallback for any other
    /// argument.
    /// </summary>
    private static string GetWaitingForText(ProfileConfiguration configuration)
    {
      if (configuration.IsWeb())
        return UIResources.WaitingForWeb;
      var applicationType = UIResources.WaitingForXRuntime;
      var argument = configuration.Argument;
      switch (argument)
      {
        case CoreClrArgument _:
          return string.Format(applicationType, ".NET Core");
        case UnityArgument _:
          return string.Format(applicationType, "Unity 2018.3 (or later)");
        case MonoArgument _:
          return string.Format(applicationType, "Mono");
        default:
          return string.Format(applicationType, ".NET Framework");
      }
    }

    /// <summary>
    /// Keeps the id-to-artefact map that profiling controllers fill and exposes it as a data rule,
    /// so snapshot-list actions can resolve the selected ids. The launcher creates one instance, so
    /// every session writes to the same map.
    /// </summary>
    internal class RiderControllerDatarulesProvider
    {
      private readonly ShellDataRulesProvider myDataRules;

      public RiderControllerDatarulesProvider(ShellDataRulesProvider dataRules)
      {
        myDataRules = dataRules;
      }

      public IdMap<IArtefact> ArtefactMap => myIdMap;
      private readonly IdMap<IArtefact> myIdMap = new IdMap<IArtefact>();

      public void BindToController([NotNull] RiderProfilingController controller)
      {
        controller.BindDataruleArtefactsTo(myIdMap);
      }

      public void BindToLifetime(Lifetime lt)
      {
        // application-level component will be bound to solution-level (RiderLaunchUserInteraction)
        myDataRules.RegisterDataRuleProvider(lt, ControllerSnapshotsId, GetDataRules);
      }

      /// <summary>
      /// Ids missing from the map are skipped. For ids [a, b] where only a is known, one rule is
      /// produced holding just a's artefact. An empty or fully unknown selection still yields the
      /// rule, with an empty list.
      /// </summary>
      private IEnumerable<IDataRule> GetDataRules(List<string> ids)
      {
        var artefacts = new List<IArtefact>();
        foreach (var id in ids)
          if (myIdMap.TryGetNode(id, out var artefact))
            artefacts.Add(artefact);
        yield return DefaultDataRules.CreateDataRule(DotTraceIdeDataConstants.Artefacts, artefacts.ToIReadOnlyList());
      }
    }

    /// <summary>
    /// Pairs the protocol session with a lifetime that ends when the frontend requests
    /// TerminateSession. Ending it runs the CloseTargetApplication handler registered in Build.
    /// </summary>
    private class RiderControllerActiveSession
    {
      public readonly Lifetime Lifetime;

      [NotNull]
      public readonly DotTraceActiveSession Source;

      public RiderControllerActiveSession(string apiOrTestMessage, IActionDefs actionDefs)
      {
        {
          Source = new DotTraceActiveSession(apiOrTestMessage, ControllerSnapshotsId, actionDefs.GetActionId<RiderControllerSnapshotListContextMenu>());
          var lifetimeDefinition = new LifetimeDefinition();
          Lifetime = lifetimeDefinition.Lifetime;
          Source.TerminateSession.Set(@void =>
          {
            // The alive check makes repeated termination requests harmless: only the first one
            // disposes the definition.
            if (lifetimeDefinition.Lifetime.IsAlive)
              lifetimeDefinition.Dispose();

            return @void;
          });
        }
      }
    }
  }
}
