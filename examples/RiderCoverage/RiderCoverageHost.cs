/*
 * Creates, in dependency order and under one lifetime that Dispose terminates, a loopback protocol
 * with two ends plus the settings store, workspace machinery, solution and coverage-plugin
 * components. The back end serves on a port and the front end connects to it as a client, each
 * with its own background scheduler, so a change made on one end arrives asynchronously on the
 * other. Each component takes references to ones built before it, so reordering the constructor
 * would hand a null property to a later component. Program reads the exposed properties, and
 * WaitUntil polls for asynchronous outcomes.
 */
using System;
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Core.Filtering.Model;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal;
using JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.PathMapping;
using JetBrains.dotCover.Ide.Core.Filtering.Model;
using JetBrains.dotCover.Ide.Core.SolutionInfrastructure.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage;
using JetBrains.dotCover.Ide.Core.Workspaces.Model;
using JetBrains.dotCover.Interactive.Core.CoverageTree.Model;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model;
using JetBrains.dotCover.RiderPlugin.Backend.UnitTesting;
using JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.SolutionCoverage;
using JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin;
using JetBrains.dotCover.RiderPlugin.Backend.Workspaces;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.ReSharper.Host.Features.BackgroundTasks;
using JetBrains.ReSharper.Host.Platform.Icons;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.Notifications;
using JetBrains.Util;
using Solution = JetBrains.ProjectModel.Solution;

namespace RiderCoverage
{
  /// <summary>
  /// Does the IDE's part: the two ends of the front end's protocol model (the back end serves a loopback port, the front
  /// end connects) and the coverage plugin's components with those of parts 013 and 021 they take, created in the order
  /// the host's container would, each given the host's stand-ins.
  /// </summary>
  public class RiderCoverageHost : IDisposable
  {
    /// <summary>
    /// Root lifetime of everything the host builds; Terminate in Dispose ends the protocol,
    /// schedulers and components together.
    /// </summary>
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition {Id = "Shell"};

    public RiderCoverageHost(string folder)
    {
      var lifetime = myLifetime.Lifetime;
      var logger = Logger.GetLogger("RiderCoverage");
      Folder = FileSystemPath.Parse(folder);

      // The protocol between the back end and the front end.
      var backEndScheduler = new SimpleBackgroundThreadDispatcher(lifetime, logger);
      // Separate schedulers keep each end's model updates on its own thread, as two processes
      // would.
      var frontEndScheduler = new SimpleBackgroundThreadDispatcher(lifetime, logger);
      // The server is created first because the client needs its port to connect.
      var wire = new Server(lifetime, backEndScheduler);
      // Server and client identity kinds keep the ids each end allocates apart.
      var backEnd = new Protocol("IDE back end", new Serializers(), new Identities(IdKind.Server), backEndScheduler, wire, lifetime);
      var frontEnd = new Protocol("IDE front end", new Serializers(), new Identities(IdKind.Client), frontEndScheduler,
        new Client(lifetime, frontEndScheduler, wire.Port), lifetime);
      // Both ends build the same SolutionModel over their own protocol, so the dotCover model sits
      // at matching places on each side; the back-end solution model is kept for components below.
      var solutionModel = new SolutionModel(lifetime, backEnd);
      BackEnd = solutionModel.GetCurrentSolution().GetDotCoverModel();
      FrontEnd = new SolutionModel(lifetime, frontEnd).GetCurrentSolution().GetDotCoverModel();

      // The shell.
      Locks = new ShellLocks();
      Settings = new SettingsStore();
      ApplicationHost = new ApplicationHost(Folder / "Host");
      // The container external workspaces resolve from holds only the settings store and the
      // path-mapping root provider.
      var hostComponents = new LightContainer();
      hostComponents.Register(Settings);
      hostComponents.Register(new PathMappingRootProvider(lifetime, logger, new SolutionStateTracker(lifetime), Settings));
      // The factory is given the assemblies that contain FilterSettingsManager and
      // ActiveWorkspaceTracker.
      WorkspaceFactory = new ExternalWorkspaceFactory(lifetime, hostComponents,
        new[] {typeof(FilterSettingsManager).Assembly, typeof(ActiveWorkspaceTracker).Assembly});
      Registry = new WorkspacesRegistry(lifetime, WorkspaceFactory);
      HostProcessParameters = new RiderWorkspaceHostProcessParameters(lifetime, new LoggerProvider(), Settings);
      var filterSettings = new FilterSettingsManager(lifetime, Settings);

      // The solution.
      Solution = new Solution("Game", Folder / "Game.sln", lifetime);
      Sessions = new UnitTestSessionRepository(lifetime);
      SnapshotFactory = new RiderCoverageSnapshotFactory(new CoverageNodeIconProvider(), new IconHost(), Locks);
      // Not stored; it is created only for the work it sets up with the registry and the back-end
      // solution model, which Program observes as a workspace appearing on the front end.
      new RiderWorkspacesRegistrar(lifetime, Registry, new RiderWorkspaceFactory(SnapshotFactory), solutionModel);
      NotificationsSink = new SolutionCoverageNotificationsSink(lifetime, new UnitTestSessionNotificationSinksRegistry(Locks), Sessions, Locks);
      // Notifications and BackgroundTasks are property initializers, which run before the
      // constructor body, so both already exist here though declared further down.
      new RiderSolutionCoverageNotificationsConsumer(lifetime, NotificationsSink, Notifications, BackgroundTasks);
      WorkspaceController = new SolutionCoverageWorkspaceController(lifetime, NotificationsSink, new ActiveWorkspaceTracker(), Locks);
      UnityFilters = new RiderUnityFiltersProvider(filterSettings, new SystemModuleFiltersProvider(), new SolutionAssemblyNamesTracker(Solution, Locks));
      // Given the back-end solution model, through which the front end's UnityCoverageRequested
      // signal, fired by Program, reaches it.
      UnityController = new RiderUnityCoverageController(lifetime, logger, solutionModel, ApplicationHost, UnityFilters, Locks);
      DebugModeOptions = new RiderCoverageHostControllerDebugModeOptions(lifetime, Settings);
      UnityExtension = new RiderCoverageHostControllerUnityExtension(lifetime, logger, UnityController, WorkspaceController, Registry,
        new SolutionCoverageThreading(lifetime, Locks), new CoverageSnapshotManager(), DebugModeOptions, Locks);
    }

    public FileSystemPath Folder { get; }
    public DotCoverModel BackEnd { get; }
    public DotCoverModel FrontEnd { get; }
    public ShellLocks Locks { get; }
    public SettingsStore Settings { get; }
    public ApplicationHost ApplicationHost { get; }
    public ExternalWorkspaceFactory WorkspaceFactory { get; }
    public WorkspacesRegistry Registry { get; }
    internal RiderWorkspaceHostProcessParameters HostProcessParameters { get; }
    public Solution Solution { get; }
    public UnitTestSessionRepository Sessions { get; }
    internal RiderCoverageSnapshotFactory SnapshotFactory { get; }
    internal SolutionCoverageNotificationsSink NotificationsSink { get; }
    public NotificationsModel Notifications { get; } = new NotificationsModel();
    public RiderBackgroundTaskHost BackgroundTasks { get; } = new RiderBackgroundTaskHost();
    internal SolutionCoverageWorkspaceController WorkspaceController { get; }
    internal RiderUnityFiltersProvider UnityFilters { get; }
    internal RiderUnityCoverageController UnityController { get; }
    public RiderCoverageHostControllerDebugModeOptions DebugModeOptions { get; }
    internal RiderCoverageHostControllerUnityExtension UnityExtension { get; }

    /// <summary>Where the Unity coverage service leaves its connection files.</summary>
    public FileSystemPath UnityConnectionsFolder =>
      ApplicationHost.GetHostFolder(HostFolderLifetime.CurrentApplicationSession, ApplicationHostDetails.Resharper) / "UnityCoverage" / "ServiceConnections";

    /// <summary>Waits until the condition holds; false when it does not within the timeout.</summary>
    public static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds = 20000)
    {
      // TickCount is in milliseconds. The subtraction stays correct across its wrap to negative
      // values because C# arithmetic is unchecked by default.
      var started = Environment.TickCount;
      // The condition is tested before the first sleep, so one that already holds returns at once.
      while (!condition())
      {
        // The limit is checked only after a false result, so a wait can run over by one condition
        // call plus up to 20 ms.
        if (Environment.TickCount - started > timeoutMilliseconds) return false;
        System.Threading.Thread.Sleep(20);
      }
      return true;
    }

    public void Dispose() => myLifetime.Terminate();
  }
}
