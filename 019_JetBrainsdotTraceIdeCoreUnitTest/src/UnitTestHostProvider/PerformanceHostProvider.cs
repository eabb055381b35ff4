/*
 * Registers a unit-test host that runs tests under the dotTrace profiler. The provider acts as its
 * own descriptor, so lookups by id or by descriptor type reach the same object. Availability is
 * decided in two stages: first a global check that profiling can start, then per-element checks of
 * the test provider's support and, off Windows, the target framework. For each launch, it takes
 * per-solution services from the launch's solution and passes them, with its own constructor
 * dependencies, to a new PerformanceTaskRunnerHostController that does the profiling.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application.Processes;
using JetBrains.Application.Threading;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestRunner;
using JetBrains.DotTrace.Ide.Core.Common.Icons;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.UI.Icons;
using JetBrains.Util;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestHostProvider
{
  [UnitTestHostProvider]
  public class PerformanceHostProvider : IHostProvider, IHostProviderDescriptor
  {
    public const string PerformanceProviderId = "Profile";
    private readonly ILogger myLogger;
    private readonly IUnitTestSessionLauncher mySessionLauncher;
    private readonly IDotTraceEvaluationTrackerFacade myEvaluationTrackerFacade;
    private readonly IProfileConfigurationManager myProfileConfigurationManager;
    private readonly IShellLocks myShellLocks;
    private readonly DependencyResolver myDependencyResolver;
    private readonly ICanStartProfiling myCanStartProfiling;

    public PerformanceHostProvider(
        Lifetime lifetime,
        ILogger logger,
        IProfileConfigurationManager profileConfigurationManager,
        IShellLocks shellLocks,
        IUnitTestSessionLauncher sessionLauncher,
        [NotNull] IDotTraceEvaluationTrackerFacade evaluationTrackerFacade,
        DependencyResolver dependencyResolver, 
        ICanStartProfiling canStartProfiling)
    {
      myLogger = logger;
      mySessionLauncher = sessionLauncher;
      myProfileConfigurationManager = profileConfigurationManager;
      myShellLocks = shellLocks;
      // Only this dependency is checked for null here; the others are stored as given.
      myEvaluationTrackerFacade = evaluationTrackerFacade ?? throw new ArgumentNullException(nameof(evaluationTrackerFacade));
      myDependencyResolver = dependencyResolver;
      myCanStartProfiling = canStartProfiling;
    }
    
    public HostProviderAvailability GetAvailability()
    {
      // This global gate comes first in every availability answer, including the per-element
      // overload below.
      if (!myCanStartProfiling.CanStart())
        return HostProviderAvailability.NotAvailable;

      return HostProviderAvailability.Available;
    }

    public HostProviderAvailability GetAvailability(IUnitTestElement element)
    {
      var availability = GetAvailability();
      if (availability != HostProviderAvailability.Available)
      {
        return availability;
      }

      // A null element means the question is asked without a specific test, so the global check
      // alone decides.
      if (element == null)
      {
        return HostProviderAvailability.Available;
      }

      // The test's own provider decides whether it can run under this host for its project and
      // target framework.
      if (!element.Id.Provider.IsSupported(
          this,
          element.Id.Project,
          element.Id.TargetFrameworkId))
      {
        return HostProviderAvailability.NotAvailable;
      }
      
      // On Windows, every element that passed the checks above is available; the framework checks
      // below apply only elsewhere.
      if (PlatformUtil.IsRunningUnderWindows)
      {
        return HostProviderAvailability.Available;
      }
      
      var isFramework = element.Id.TargetFrameworkId.IsNetFramework;
      // True for any .NET Core target whose major version is above 1. For example, 2.1 (major 2)
      // and 3.1 (major 3) pass, while 1.1 (major 1) fails.
      var isCore31 = element.Id.TargetFrameworkId.IsNetCoreApp && element.Id.TargetFrameworkId.Version.Major > 1;

      // Off Windows, only .NET Framework and .NET Core 2 or later targets are offered.
      if (!isFramework && !isCore31)
      {
        return HostProviderAvailability.NotAvailable;
      }

      return HostProviderAvailability.Available;
    }

    public bool SuppressBuild()
    {
      return false;
    }

    /// <summary>
    /// A new controller is built for every launch. Solution-scoped components come from
    /// launch.Solution, while the rest come from this provider's fields.
    /// </summary>
    public ITaskRunnerHostController CreateHostController(IUnitTestLaunch launch)
    {
      var solution = launch.Solution;
      var packetHandler = solution.GetComponent<ProfilerPacketHandler>();
      var threading = solution.GetComponent<IThreading>();
      var controlKindProvider = solution.GetComponent<IControlKindProvider>();
      var solutionPatcher = solution.GetComponent<ISolutionProcessStartInfoPatcher>();
      // ID is passed as hostId, so the controller reports the same id as this provider.
      var runner = new PerformanceTaskRunnerHostController(myLogger, launch, packetHandler, myShellLocks, threading,
          ID, mySessionLauncher, myProfileConfigurationManager, controlKindProvider, myEvaluationTrackerFacade, solutionPatcher, myDependencyResolver);

      return runner;
    }

    public string ID { get; } = PerformanceProviderId;

    public IHostProvider Provider => this;

    public int Priority { get; } = -1;

    public IconId Icon => DotTraceThemedIcons.UtrProfile.Id;

    /// <summary>
    /// The single placeholder takes the text being profiled; for example, "Tests" gives "Profile
    /// Tests".
    /// </summary>
    public string Format { get; } = "Profile {0}";

    public string ShortText { get; } = PerformanceProviderId;
  }
}
