/*
 * Marks the components in this namespace as requiring eight zones, from the Rider model and
 * project model to the timeline framework. The empty marker class has meaning only through the
 * interfaces it implements.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.SubsystemsManagement;
using JetBrains.Common.Timeline.Framework.Interface;
using JetBrains.Common.Util.Shell;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.ProjectModel;
using JetBrains.Profiler.ProfilingSessions;
using JetBrains.ReSharper.Host.Env;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.ShellComponents
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IRiderModelZone>,
        IRequire<IProjectModelZone>,
        IRequire<IViewerOpenerZone>,
        IRequire<IPerformanceSnapshotManagementZone>,
        IRequire<IDotTraceZone>,
        IRequire<IRiderFeatureZone>,
        IRequire<ISubsystemsManagementZone>,
        IRequire<ITimelineFrameworkZone>
    {
    }
}
