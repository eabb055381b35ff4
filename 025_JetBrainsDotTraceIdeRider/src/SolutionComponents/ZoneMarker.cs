/*
 * Declares the zones that the components in this namespace depend on, so the platform loads them
 * only when all nine zones listed below are active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.SubsystemsManagement;
using JetBrains.Common.Timeline.Framework.Interface;
using JetBrains.Common.Util.Shell;
using JetBrains.Common.Util.Shell.Remoting.Zones;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.Profiler.ProfilingSessions;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Env;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents
{
  /// <summary>
  /// This type has no members; the dependency is carried only by the IRequire interfaces and the
  /// ZoneMarker attribute.
  /// </summary>
  [ZoneMarker]
    public class ZoneMarker : IRequire<IRiderModelZone>,
                              IRequire<IProjectModelZone>,
                              IRequire<IViewerOpenerZone>,
                              IRequire<IPerformanceSnapshotManagementZone>,
                              IRequire<IDotTraceZone>,
                              IRequire<IRiderFeatureZone>,
                              IRequire<ISubsystemsManagementZone>,
                              IRequire<ITimelineFrameworkZone>,
                              IRequire<ILocalSideZone>
    {
    }
}
