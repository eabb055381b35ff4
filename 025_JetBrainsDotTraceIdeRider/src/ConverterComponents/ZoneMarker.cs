/*
 * Declares a zone marker whose eight IRequire interfaces name the zones that components in this
 * namespace depend on, so the platform activates them only alongside those zones.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.SubsystemsManagement;
using JetBrains.Common.Timeline.Framework.Interface;
using JetBrains.Common.Util.Shell.Remoting.Zones;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.Profiler.ProfilingSessions;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Env;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.ConverterComponents
{
  /// <summary>
  /// The class body is empty because the attribute and interface list carry all the information.
  /// </summary>
  [ZoneMarker]
  public class ZoneMarker : IRequire<IRiderModelZone>,
    IRequire<IDotTraceZone>,
    IRequire<ILocalSideZone>,
    IRequire<IRiderFeatureZone>,
    IRequire<ISubsystemsManagementZone>,
    IRequire<ITimelineFrameworkZone>,
    IRequire<IPerformanceSnapshotManagementZone>,
    IRequire<IProjectModelZone>
  {
  }
}
