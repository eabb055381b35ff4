/*
 * Switches on a fixed set of profiler, timeline, viewer, activity-tracking and unit-testing zones,
 * and ties this package to the Rider product environment zone. The activator lists each zone it
 * enables as an IActivate interface. The marker class states the one zone it requires.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Environment;

namespace JetBrains.DotTrace.Ide.RiderActivator.Activators {
    /// <summary>
    /// Each IActivate&lt;T&gt; below names one zone this activator switches on; the class has no
    /// members besides the enablement check.
    /// </summary>
    [ZoneActivator]
    public class Activator : IActivate<DotTrace.DataStructures.Zones.IDotTraceZone>
                           , IActivate<Profiler.ProfilingSessions.IPerformanceSnapshotManagementZone>
                           , IActivate<Common.Util.Shell.Remoting.Zones.ILocalSideZone>
                           , IActivate<Common.Util.Shell.IDotCommonSharedZone>
                           , IActivate<Common.ActivityTracking.IDotCommonActivityTrackingZone>
                           , IActivate<Common.SubsystemsManagement.ISubsystemsManagementZone>
                           , IActivate<Common.Timeline.Framework.Interface.ITimelineFrameworkZone>
                           , IActivate<Profiler.Zones.IProfilerZone>
                           , IActivate<Profiler.Zones.ITimelineProfilerZone>
                           , IActivate<Profiler.Zones.IPerformanceProfilerZone>
                           , IActivate<Common.SystemModulesOptionsManager.IDotCommonSystemModulesZone>
                           , IActivate<Common.Util.Shell.IViewerOpenerZone>
                           , IActivate<Features.Zones.ITimelineViewerZone>
                           , IActivate<Common.UnitTesting.HostController.IDotCommonUnitTestingZone>
                           , IActivate<Common.UnitTesting.ControlKindProviders.IDotCommonControlKindProvidersZone>
    {
        /// <summary>
        /// Always true, so activation never depends on runtime state or settings.
        /// </summary>
        public bool ActivatorEnabled() => true;
    }

    /// <summary>
    /// Marks the namespace's package as requiring the Rider product environment zone, so its
    /// components are bound to hosts that provide that zone.
    /// </summary>
    [ZoneMarker]
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once ClassNeverInstantiated.Global
    public class ZoneMarker : IRequire<ReSharper.Host.Product.IRiderProductEnvironmentZone>
    {
    }
}
