/*
 * Lets dotCover's coverage host run unit tests in Rider only when both the shared base host
 * provider and a Rider-specific checker allow it. The constructor passes every dependency except
 * the checker to the base class. GetAvailability asks the base first and consults the checker only
 * when the base reports DefaultAvailable. Any other base verdict is returned unchanged.
 */
using JetBrains.Annotations;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Ide.Core.EvaluationTracker.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.ReSharper.Host.Features.UnitTesting;
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting
{
  [UnitTestHostProvider]
  [UnitTestHostProviderDescriptor]
  class RiderCoverageHostProvider : CoverageHostProvider
  {
    [NotNull]
    private readonly IRiderUnitTestCoverageAvailabilityChecker myAvailabilityChecker;

    public RiderCoverageHostProvider(
      [NotNull] IWorkspaceFactory workspaceFactory,
      [NotNull] IConfigurationFactory configurationFactory,
      [NotNull] IConfiguratorFacade configuratorFacade,
      [NotNull] IEvaluationTrackerFacade evaluationTrackerFacade,
      [NotNull] IProfilerLauncher profilerLauncher,
      [NotNull] ISettingsStore settingsStore,
      [NotNull] ICoverageSnapshotManager coverageSnapshotManager,
      [NotNull] IThreading threading,
      [NotNull] IRiderUnitTestCoverageAvailabilityChecker availabilityChecker,
      [NotNull] DependencyResolver dependencyResolver)
      : base(workspaceFactory, configurationFactory, configuratorFacade, evaluationTrackerFacade, profilerLauncher, settingsStore, coverageSnapshotManager, threading, dependencyResolver)
    {
      // Used only by GetAvailability; the base class never receives the checker.
      myAvailabilityChecker = availabilityChecker;
    }

    /// <summary>
    /// Verifies the unit tests cover-ability.
    /// </summary>
    /// <param name="element">The unit test element</param>
    /// <returns>Unit test host provider availability</returns>
    public override HostProviderAvailability GetAvailability(IUnitTestElement element)
    {
      var availability = base.GetAvailability(element);

      if (availability == HostProviderAvailability.DefaultAvailable)
      {
        // Whatever the checker returns becomes the final answer, even when it differs from
        // DefaultAvailable. So for a test the base accepts by default, the checker has the last
        // word.
        availability = myAvailabilityChecker.GetAvailability(element);
      }

      return availability;
    }
  }
}
