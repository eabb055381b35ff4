/*
 * Limits this namespace's controller components to contexts where both the subsystems management
 * and timeline framework zones are active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.SubsystemsManagement;
using JetBrains.Common.Timeline.Framework.Interface;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Controller
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ISubsystemsManagementZone>, IRequire<ITimelineFrameworkZone>
  {
  }
}
