/*
 * Makes the components in this namespace load only when the timeline snapshot zone is active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DotTrace.DalInterface.Zones;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Timeline
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ITimelineSnapshotZone>
  {
  }
}
