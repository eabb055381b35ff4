/*
 * Marks this namespace's components as needing the viewer-opener, snapshot-management,
 * subsystems-management and timeline-framework zones, so they load only when those zones are
 * active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.Util.Shell;
using JetBrains.Common.Timeline.Framework.Interface;
using JetBrains.Profiler.ProfilingSessions;
using JetBrains.Common.SubsystemsManagement;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IViewerOpenerZone>,
            IRequire<IPerformanceSnapshotManagementZone>, 
            IRequire<ISubsystemsManagementZone>,
            IRequire<ITimelineFrameworkZone>
  {
  }
}
