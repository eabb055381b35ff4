/*
 * Registers the "Cover" unit-test host and describes it to the test UI: priority 0, no icon, the
 * format "Cover {0}" and the short text "Cover". It is always available in general. For a single
 * element it is available whenever the element's test provider accepts this host for its project
 * and target framework. For each launch it builds a new CoverageTaskRunnerHostController,
 * combining the shell-level services it keeps with components looked up from the launch's solution
 * and a settings store bound to that solution.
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
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.UI.Icons;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider
{
  /// <summary>
  /// The "Cover" host: runs tests under the coverage profiler and adds their coverage to the solution's cumulative
  /// snapshot.
  /// </summary>
  [UnitTestHostProvider]
  public class CoverageHostProvider : ICoverageHostProvider, IHostProviderDescriptor
  {
    /// <summary>
    /// Serves as both ID and ShortText, and is passed to each controller as its host id.
    /// </summary>
    public const string CoverageProviderId = "Cover";

    /// <summary>
    /// These fields hold services shared by every launch; each is passed unchanged to every
    /// controller this provider creates.
    /// </summary>
    private readonly IWorkspaceFactory myWorkspaceFactory;
    private readonly IConfigurationFactory myConfigurationFactory;
    private readonly IConfiguratorFacade myConfiguratorFacade;
    private readonly IEvaluationTrackerFacade myEvaluationTrackerFacade;
    private readonly IProfilerLauncher myProfilerLauncher;
    private readonly ISettingsStore mySettingsStore;
    private readonly ICoverageSnapshotManager myCoverageSnapshotManager;
    private readonly IThreading myThreading;
    private readonly DependencyResolver myDependencyResolver;

    public CoverageHostProvider(IWorkspaceFactory workspaceFactory, IConfigurationFactory configurationFactory, IConfiguratorFacade configuratorFacade,
      IEvaluationTrackerFacade evaluationTrackerFacade, IProfilerLauncher profilerLauncher, ISettingsStore settingsStore,
      ICoverageSnapshotManager coverageSnapshotManager, IThreading threading, DependencyResolver dependencyResolver)
    {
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

    public string ID => CoverageProviderId;

    /// <summary>
    /// The descriptor and the provider it describes are the same object.
    /// </summary>
    public IHostProvider Provider => this;

    public int Priority => 0;

    public IconId Icon => null;

    /// <summary>
    /// A format pattern with a single placeholder, so the caller's text follows "Cover ".
    /// </summary>
    public string Format => "Cover {0}";

    public string ShortText => CoverageProviderId;

    public virtual HostProviderAvailability GetAvailability() => HostProviderAvailability.Available;

    /// <summary>
    /// A null element asks in general; else the element's test provider must accept this host for its project and
    /// framework.
    /// </summary>
    public virtual HostProviderAvailability GetAvailability(IUnitTestElement element) =>
      element?.Id.Provider == null || element.Id.Provider.IsSupported(this, element.Id.Project, element.Id.TargetFrameworkId)
        ? HostProviderAvailability.Available
        : HostProviderAvailability.NotAvailable;

    /// <summary>
    /// Returns false, so covering tests does not ask to skip building the solution first.
    /// </summary>
    public bool SuppressBuild() => false;

    /// <summary>
    /// Virtual, so a derived provider can return another controller; every call makes a new
    /// controller, and that controller registers the launch with the control kind provider in its
    /// constructor.
    /// </summary>
    public virtual ITaskRunnerHostController CreateHostController(IUnitTestLaunch launch)
    {
      var solution = launch.Solution;
      // Solution components are looked up on each call from launch.Solution, and the settings
      // store is bound transiently to that solution's data context, so a launch sees its own
      // solution's settings.
      return new CoverageTaskRunnerHostController(
        ID,
        Logger.GetLogger(typeof(CoverageTaskRunnerHostController)),
        launch,
        solution.GetComponent<ProfilerPacketHandler>(),
        solution.GetComponent<IUnitTestingFiltersProvider>(),
        solution.GetComponent<ISolutionCoverageWorkspaceController>(),
        solution.GetComponent<ISolutionCoverageThreading>(),
        solution.GetComponent<IUnitTestSessionNotificationSinksRegistry>(),
        solution.GetComponent<IUnitTestSessionSnapshotGroupsInfoProvider>(),
        myWorkspaceFactory,
        myEvaluationTrackerFacade,
        myConfigurationFactory,
        myConfiguratorFacade,
        myProfilerLauncher,
        mySettingsStore.BindToContextTransient(ContextRange.Smart(solution.ToDataContext())),
        solution.GetComponent<ICoverageHostControllerDebugModeOptions>(),
        myCoverageSnapshotManager,
        solution.GetComponent<ISolutionProcessStartInfoPatcher>(),
        solution.GetComponent<IControlKindProvider>(),
        solution.GetComponents<ICoverageTaskRunnerHostControllerExtension>(),
        myDependencyResolver,
        myThreading);
    }
  }
}
