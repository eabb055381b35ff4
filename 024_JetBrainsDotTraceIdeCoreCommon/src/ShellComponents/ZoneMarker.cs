/*
 * Loads these components only when the project model, dotTrace and performance snapshot management
 * zones are all active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.Profiler.ProfilingSessions;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IProjectModelZone>, IRequire<IDotTraceZone>, IRequire<IPerformanceSnapshotManagementZone>
    {
    }
}
