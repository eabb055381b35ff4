/*
 * Builds a continuous-testing coverage task runner host controller for each unit-test launch,
 * under a fixed provider id. Availability checks go unchanged to an injected
 * ICoverageHostProvider, so this provider is offered exactly when that one is. Application-level
 * services are injected once through the constructor and kept in fields. Solution-scoped
 * components are resolved from the launch's solution each time CreateHostController runs. Both
 * sets are then handed to the new controller along with a settings view bound to that solution.
 */
using JetBrains.Application.Processes;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Ide.Core.EvaluationTracker.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.ContinuousTesting.HostProvider
{
  [UnitTestHostProvider]
  public class ContinuousTestingCoverageHostProvider : IHostProvider
  {
    /// <summary>
    /// Returned by ID and passed as the first argument to every controller built here, so changing
    /// it changes the identity each controller is created with.
    /// </summary>
    public const string ProviderId = "ContinuousTestingHostProviderId";

    /// <summary>
    /// Both GetAvailability overloads forward to this provider and return its answer unaltered.
    /// </summary>
    private readonly ICoverageHostProvider myCoverageHostProvider;
    private readonly IWorkspaceFactory myWorkspaceFactory;
    private readonly IConfigurationFactory myConfigurationFactory;
    private readonly IConfiguratorFacade myConfiguratorFacade;
    private readonly IEvaluationTrackerFacade myEvaluationTrackerFacade;
    private readonly IProfilerLauncher myProfilerLauncher;
    private readonly ISettingsStore mySettingsStore;
    private readonly ICoverageSnapshotManager myCoverageSnapshotManager;
    private readonly IThreading myThreading;
    private readonly DependencyResolver myDependencyResolver;

    /// <summary>
    /// Stores each dependency as given; nothing here checks for null, so a missing service only
    /// fails once it is used.
    /// </summary>
    public ContinuousTestingCoverageHostProvider(
      ICoverageHostProvider coverageHostProvider,
      IWorkspaceFactory workspaceFactory,
      IConfigurationFactory configurationFactory,
      IConfiguratorFacade configuratorFacade,
      IEvaluationTrackerFacade evaluationTrackerFacade,
      IProfilerLauncher profilerLauncher,
      ISettingsStore settingsStore,
      ICoverageSnapshotManager coverageSnapshotManager,
      IThreading threading,
      DependencyResolver dependencyResolver)
    {
      myCoverageHostProvider = coverageHostProvider;
      myWorkspaceFactory = workspaceFactory;
      myConfigurationFactory = configurationFactory;
      myConfiguratorFacade = configuratorFacade;
      myEvaluationTrackerFacade = evaluationTrackerFacade;
      myProfilerLauncher = profilerLauncher;
      mySettingsStore = settingsStore;
      myCoverageSnapshotManager = coverageSnapshotManager;
      myThreading = threading;
      myDependencyResolver = dependencyResolver;
    }

    public string ID
    {
      get { return ProviderId; }
    }

    /// <summary>
    /// Session-wide availability, taken directly from the wrapped coverage host provider.
    /// </summary>
    public virtual HostProviderAvailability GetAvailability()
    {
      return myCoverageHostProvider.GetAvailability();
    }

    /// <summary>
    /// Per-element availability, also passed straight through, so elements the wrapped provider
    /// rejects are rejected here too.
    /// </summary>
    public virtual HostProviderAvailability GetAvailability(IUnitTestElement element)
    {
      return myCoverageHostProvider.GetAvailability(element);
    }

    /// <summary>
    /// Returning false means this provider never asks for the build before a run to be skipped.
    /// </summary>
    public bool SuppressBuild()
    {
      return false;
    }

    /// <summary>
    /// Solution components are looked up on every call rather than held in fields, so each
    /// controller works with the solution of its own launch.
    /// </summary>
    public virtual ITaskRunnerHostController CreateHostController(IUnitTestLaunch launch)
    {
      var solution = launch.Solution;
      var profilerPacketHandler = solution.GetComponent<ProfilerPacketHandler>();
      var solutionCoverageWorkspaceController = solution.GetComponent<ISolutionCoverageWorkspaceController>();
      var solutionCoverageThreading = solution.GetComponent<ISolutionCoverageThreading>();
      var unitTestSessionNotificationSinksRegistry = solution.GetComponent<IUnitTestSessionNotificationSinksRegistry>();
      var sessionSnapshotGroupsInfoProvider = solution.GetComponent<IUnitTestSessionSnapshotGroupsInfoProvider>();
      var preloadedCoverageTaskRunnersPool = solution.GetComponent<IPreloadedCoverageTaskRunnersPool>();
      // A fresh transient settings binding is made per launch, scoped through a smart context
      // range built from the solution's data context, so settings resolve for that solution.
      var bindToContextTransient = mySettingsStore
        .BindToContextTransient(ContextRange.Smart(solution.ToDataContext()), BindToContextFlags.Normal);
      var coverageHostControllerDebugModeOptions = solution.GetComponent<ICoverageHostControllerDebugModeOptions>();
      var unitTestingFiltersProvider = solution.GetComponent<IUnitTestingFiltersProvider>();
      var controlKindProvider = solution.GetComponent<IControlKindProvider>();
      var solutionProcessStartInfoPatcher = solution.GetComponent<ISolutionProcessStartInfoPatcher>();
      // Collects every registered extension, which may be an empty collection, and passes the
      // collection on unchanged.
      var taskRunnerHostControllerExtensions = solution.GetComponents<ICoverageTaskRunnerHostControllerExtension>();
      // Arguments are positional and must follow the controller constructor's parameter order; the
      // logger is created under the controller's own name.
      return new ContinuousTestingCoverageTaskRunnerHostController(
        ID,
        JetBrains.Util.Logger.GetLogger("ContinuousTestingCoverageTaskRunnerHostController"),
        launch,
        profilerPacketHandler,
        unitTestingFiltersProvider,
        solutionCoverageWorkspaceController,
        solutionCoverageThreading,
        unitTestSessionNotificationSinksRegistry,
        sessionSnapshotGroupsInfoProvider,
        myWorkspaceFactory,
        myEvaluationTrackerFacade,
        myConfigurationFactory,
        myConfiguratorFacade,
        myProfilerLauncher,
        preloadedCoverageTaskRunnersPool,
        bindToContextTransient,
        coverageHostControllerDebugModeOptions,
        myCoverageSnapshotManager,
        solutionProcessStartInfoPatcher,
        controlKindProvider,
        taskRunnerHostControllerExtensions,
        myDependencyResolver,
        myThreading);
    }
  }
}
