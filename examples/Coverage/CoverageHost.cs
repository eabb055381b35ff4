/*
 * Creates by hand every shell and solution component the coverage demo needs and exposes them as
 * properties for Program to drive. Each object is built only after all the objects it takes. The
 * shell part lives on myShellLifetime, and the solution part on SolutionLifetime, nested in it, so
 * Dispose ends both. Many components share the same instances: Locks, Settings, Profiler,
 * WorkspaceFactory, Sessions, WorkspaceController and NotificationsSink. Solution components are
 * put on Solution through the two Register helpers. Workspace reports the latest workspace the
 * factory made, and WaitUntil polls for conditions that become true later.
 */
using System;
using System.IO;
using System.Reflection;
using JetBrains.Application;
using JetBrains.Application.changes;
using JetBrains.Application.FileSystemTracker;
using JetBrains.Application.Processes;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Common.ActivityTracking;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.OutOfProcessStrategy;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.DocumentManagers;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Core.Filtering.Model;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal;
using JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model;
using JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.PathMapping;
using JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.StatementRangesBuilders.SolutionCoverage;
using JetBrains.dotCover.Ide.Core.EvaluationTracker.Model;
using JetBrains.dotCover.Ide.Core.Filtering.Model;
using JetBrains.dotCover.Ide.Core.SolutionInfrastructure.Model;
using JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.ContinuousTesting.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage;
using JetBrains.dotCover.Ide.Core.Workspaces.Model;
using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Impl;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model;
using JetBrains.dotCover.Interactive.Core.Filtering.Model;
using JetBrains.dotCover.Interactive.Core.Settings;
using JetBrains.dotCover.Interactive.Core.Workspaces.Model.External;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Caches;
using JetBrains.ProjectModel.Features.SolutionBuilders;
using JetBrains.ProjectModel.Tasks;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
using JetBrains.ReSharper.UnitTesting.MSTest.Provider.New;
using JetBrains.Util;

namespace Coverage
{
  /// <summary>
  /// Does the IDE's part: creates the shell components of the coverage parts and, for a solution of the folder, its
  /// solution components, in the order the host's container would, each given the host's stand-ins.
  /// </summary>
  public class CoverageHost : IDisposable
  {
    /// <summary>
    /// The Id only names the lifetime. Terminating it in Dispose ends everything created on it and
    /// on the solution lifetime nested under it.
    /// </summary>
    private readonly LifetimeDefinition myShellLifetime = new LifetimeDefinition {Id = "Shell"};

    public CoverageHost(string folder, string solutionName)
    {
      var lifetime = myShellLifetime.Lifetime;
      // Everything the host writes goes under this folder: Host, RawSnapshots, Caches and the
      // solution file.
      Folder = FileSystemPath.Parse(folder);

      // The shell.
      Settings = new SettingsStore();
      Locks = new ShellLocks();
      ApplicationHost = new ApplicationHost(Folder / "Host");
      var loggerProvider = new LoggerProvider();
      GlobalSettings = new GlobalSettingsProvider(Settings);
      ActivityTracker = new ActivityTrackingManager(lifetime, new ActivityTrackingMonitorFactory(), GlobalSettings);
      FilterSettings = new FilterSettingsManager(lifetime, Settings);
      ApplicationFilters = new CoverApplicationFiltersProvider(Settings, FilterSettings, new SystemModuleFiltersProvider());
      WorkspaceHostParameters = new WorkspaceHostProcessParameters(lifetime, loggerProvider, Settings);
      SolutionStateTracker = new SolutionStateTracker(lifetime);
      PathMappingRootProvider = new PathMappingRootProvider(lifetime, Logger.GetLogger("PathMappingRootProvider"), SolutionStateTracker, Settings);
      Evaluation = new EvaluationTrackerFacade();
      // Raw snapshots go to RawSnapshots under the folder. Program reads Profiler.Started to see
      // what was launched.
      Profiler = new CoverageProfilerLauncher((Folder / "RawSnapshots").FullPath);
      var snapshotManager = new CoverageSnapshotManager();
      // The light container holds only the settings and the path mapping root. The workspace
      // factory receives it together with the assemblies of FilterSettingsManager and
      // SolutionCoverageWorkspaceController.
      var hostComponents = new LightContainer();
      hostComponents.Register(Settings);
      hostComponents.Register(PathMappingRootProvider);
      WorkspaceFactory = new ExternalWorkspaceFactory(lifetime, hostComponents,
        new[] {typeof(FilterSettingsManager).Assembly, typeof(SolutionCoverageWorkspaceController).Assembly});
      // Profiler fills two parameters of each host provider. Both providers share the snapshot
      // manager, Evaluation, Settings and Locks, but each gets its own ConfiguratorFacade and
      // DependencyResolver.
      CoverageHostProvider = new CoverageHostProvider(WorkspaceFactory, Profiler, new ConfiguratorFacade(), Evaluation, Profiler, Settings,
        snapshotManager, Locks, new DependencyResolver());
      // The continuous-testing provider takes the plain coverage provider as its first argument,
      // so it can only be built after it.
      ContinuousTestingHostProvider = new ContinuousTestingCoverageHostProvider(CoverageHostProvider, WorkspaceFactory, Profiler,
        new ConfiguratorFacade(), Evaluation, Profiler, Settings, snapshotManager, Locks, new DependencyResolver());
      UnitTestHost = new UnitTestHost();
      // Only the plain coverage provider is registered with UnitTestHost. Program drives the
      // continuous-testing one directly through its property.
      UnitTestHost.Register(CoverageHostProvider);

      // The solution.
      SolutionLifetime = lifetime.CreateNested();
      var solutionLifetime = SolutionLifetime.Lifetime;
      // The solution file is the folder plus name plus ".sln", for example Calc.sln for the name
      // Program passes.
      Solution = new Solution(solutionName, Folder / (solutionName + ".sln"), solutionLifetime);
      var logger = Logger.GetLogger("Coverage");
      ChangeManager = new ChangeManager();
      DocumentManager = new DocumentManager(ChangeManager);
      FileSystemTracker = new FileSystemTracker();
      Psi = new PsiServices();
      Builder = new SolutionBuilder(solutionLifetime);
      LoadTasks = new SolutionLoadTasksScheduler();
      Sessions = new UnitTestSessionRepository(solutionLifetime);
      VsTestCases = new DotNetVsTestCaseMap();
      MsTestCases = new MsTestTestCaseMap();
      // The argument pattern ends in a {0} placeholder. Program later takes the last word of a
      // /bin/sh start's arguments as a preloaded runner's id.
      TaskRunner = new ExternalTaskRunner(FileSystemPath.Parse("/bin/sh"), "-c \"sleep 2\" {0}");
      // Put on Solution and not kept in any property.
      Register(Psi, new ProfilerPacketHandler(), new SolutionProcessStartInfoPatcher(), new DefaultCoverageHostControllerDebugModeOptions(),
        new ControlKindProvider(new[] {new OutOfProcessControlKindProvider()}, logger));

      // The cache and the changes tracker share one calculator instance.
      var checksumsCalculator = new DocumentChecksumsCalculator();
      ChecksumsCache = new JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.DocumentChecksumsCache(checksumsCalculator);
      ChangesTracker = new SolutionCoverageDocumentChangesTracker(logger, solutionLifetime, DocumentManager, ChangeManager,
        new DocumentSavedStatesProvider(FileSystemTracker), checksumsCalculator, ChecksumsCache, Locks);
      // The generic Register returns its argument, so a component is registered and kept in a
      // local in one statement.
      var threading = Register(new SolutionCoverageThreading(solutionLifetime, Locks));
      var sinksRegistry = Register(new UnitTestSessionNotificationSinksRegistry(Locks));
      NotificationsSink = new SolutionCoverageNotificationsSink(solutionLifetime, sinksRegistry, Sessions, Locks);
      WorkspaceController = Register(new SolutionCoverageWorkspaceController(solutionLifetime, NotificationsSink, new ActiveWorkspaceTracker(), Locks));
      DataLocation = new SolutionCoverageDataLocationProvider(Solution, new SolutionCaches(Folder / "Caches" / "Solution.00"), ApplicationHost);
      // Not kept in a property. It is built only after the tracker, builder, workspace controller
      // and threading it takes.
      new SolutionCoverageDocumentChangesTrackingController(solutionLifetime, ChangesTracker, Builder, WorkspaceController, threading, Locks);
      RangesBuilder = new SolutionCoverageDocumentStatementRangesBuilder(logger, ChangesTracker, ChecksumsCache, ChangeManager, DocumentManager,
        new DocumentContextProvider(DocumentManager), Locks);
      CoverageTreeMapper = new DocumentToCoverageTreeMapper(Solution, Psi, Locks);
      MissingCoverage = new SolutionCoverageMissingCoverageInfoTracker(solutionLifetime, WorkspaceController, Sessions,
        new SolutionCoverageAnalyzableElementsProvider(Locks, VsTestCases, UnitTestHost), Locks, logger);
      new SolutionCoverageSnapshotElementsSynchronizer(solutionLifetime, logger, Sessions, WorkspaceController, NotificationsSink, threading, Locks);
      // Registered and kept. It receives a tracker of Solution's assembly names, made here with
      // the shared locks.
      UnitTestingFilters = Register(new UnitTestingFiltersProvider(solutionLifetime, FilterSettings, new SolutionAssemblyNamesTracker(Solution, Locks)));
      new SolutionCoverageSnapshotFiltersSynchronizer(solutionLifetime, logger, UnitTestingFilters, WorkspaceController, threading, NotificationsSink,
        LoadTasks, Locks);
      new SolutionCoverageSnapshotAssembliesSynchronizer(solutionLifetime, logger, Solution, Builder, UnitTestingFilters, ChangeManager, Sessions,
        WorkspaceController, NotificationsSink, threading, LoadTasks, Locks);
      BrowserActivator = new SolutionCoverageBrowserActivator(solutionLifetime, Sessions, Locks);
      GroupsInfo = Register(new UnitTestSessionSnapshotGroupsInfoProvider(logger, Locks, VsTestCases, MsTestCases));
      SnapshotLocation = new UnitTestSessionSnapshotLocationProvider(Solution, ApplicationHost);
      AgentEvents = new TaskRunnerAgentEventsListenerInterceptor(solutionLifetime);
      // The pool receives Profiler twice, together with the task runner and the AgentEvents
      // interceptor created just above.
      Register(new PreloadedCoverageTaskRunnersPool(solutionLifetime, TaskRunner, Profiler, AgentEvents, Profiler));
      // Comes after the workspace controller, factory, notifications sink and data location it
      // takes.
      new SolutionCoverageWorkspaceInitializer(solutionLifetime, WorkspaceController, WorkspaceFactory, NotificationsSink, DataLocation, Locks, logger);
      // Created last, once every other solution component exists, and given the tracker made in
      // the shell part.
      new SolutionOpenedNotifier(Solution, SolutionStateTracker);
    }

    public FileSystemPath Folder { get; }
    public SettingsStore Settings { get; }
    public ShellLocks Locks { get; }
    public ApplicationHost ApplicationHost { get; }
    public GlobalSettingsProvider GlobalSettings { get; }
    internal ActivityTrackingManager ActivityTracker { get; }
    public FilterSettingsManager FilterSettings { get; }
    public CoverApplicationFiltersProvider ApplicationFilters { get; }
    public WorkspaceHostProcessParameters WorkspaceHostParameters { get; }
    public SolutionStateTracker SolutionStateTracker { get; }
    internal PathMappingRootProvider PathMappingRootProvider { get; }
    public EvaluationTrackerFacade Evaluation { get; }
    public CoverageProfilerLauncher Profiler { get; }
    public ExternalWorkspaceFactory WorkspaceFactory { get; }
    public CoverageHostProvider CoverageHostProvider { get; }
    public ContinuousTestingCoverageHostProvider ContinuousTestingHostProvider { get; }
    public UnitTestHost UnitTestHost { get; }

    /// <summary>
    /// A definition rather than a plain lifetime, so a caller can end the solution part without
    /// ending the shell.
    /// </summary>
    public LifetimeDefinition SolutionLifetime { get; }
    public Solution Solution { get; }
    public ChangeManager ChangeManager { get; }
    public DocumentManager DocumentManager { get; }
    public FileSystemTracker FileSystemTracker { get; }
    public PsiServices Psi { get; }
    public SolutionBuilder Builder { get; }
    public SolutionLoadTasksScheduler LoadTasks { get; }
    public UnitTestSessionRepository Sessions { get; }
    public DotNetVsTestCaseMap VsTestCases { get; }
    public MsTestTestCaseMap MsTestCases { get; }
    public ExternalTaskRunner TaskRunner { get; }
    public JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.DocumentChecksumsCache ChecksumsCache { get; }
    internal SolutionCoverageDocumentChangesTracker ChangesTracker { get; }
    internal SolutionCoverageNotificationsSink NotificationsSink { get; }
    internal SolutionCoverageWorkspaceController WorkspaceController { get; }
    internal SolutionCoverageDataLocationProvider DataLocation { get; }
    internal SolutionCoverageDocumentStatementRangesBuilder RangesBuilder { get; }
    internal DocumentToCoverageTreeMapper CoverageTreeMapper { get; }
    internal SolutionCoverageMissingCoverageInfoTracker MissingCoverage { get; }
    public UnitTestingFiltersProvider UnitTestingFilters { get; }
    internal SolutionCoverageBrowserActivator BrowserActivator { get; }
    internal UnitTestSessionSnapshotGroupsInfoProvider GroupsInfo { get; }
    internal UnitTestSessionSnapshotLocationProvider SnapshotLocation { get; }
    public TaskRunnerAgentEventsListenerInterceptor AgentEvents { get; }

    /// <summary>The workspace the solution's coverage is bound to, once it is.</summary>
    public ExternalWorkspace Workspace
    {
      // Locks the factory's list while reading it and returns its last element, or null while the
      // list is empty; with two workspaces it returns the one at index 1.
      get
      {
        lock (WorkspaceFactory.Workspaces)
          return WorkspaceFactory.Workspaces.Count == 0 ? null : WorkspaceFactory.Workspaces[WorkspaceFactory.Workspaces.Count - 1];
      }
    }

    /// <summary>
    /// Registers one component on Solution and hands it back with the type it was passed as.
    /// </summary>
    private T Register<T>(T component)
    {
      Solution.Register(component);
      return component;
    }

    /// <summary>
    /// Registers any number of components on Solution in argument order.
    /// </summary>
    private void Register(params object[] components)
    {
      foreach (var component in components)
        Solution.Register(component);
    }

    /// <summary>Edits a document as the IDE does: as main-thread work.</summary>
    public void Edit(Action edit) => Locks.ExecuteOrQueue("Edit document", edit);

    /// <summary>Waits until the condition holds; false when it does not within the timeout.</summary>
    public static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
    {
      // Environment.TickCount counts milliseconds and wraps around, but the difference stays right
      // across a wrap because int subtraction wraps too when unchecked. The condition is tested
      // before each timeout check, so a true condition always wins. With the default 10000 ms and
      // 20 ms sleeps it is tested at most about 500 times.
      var started = Environment.TickCount;
      while (!condition())
      {
        if (Environment.TickCount - started > timeoutMilliseconds) return false;
        System.Threading.Thread.Sleep(20);
      }
      return true;
    }

    /// <summary>
    /// Ends the shell lifetime and with it the nested SolutionLifetime.
    /// </summary>
    public void Dispose() => myShellLifetime.Terminate();
  }
}
