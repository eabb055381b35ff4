/*
 * Declares that components in this namespace require the snapshot features zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DotTrace.Common.DalInterface.Zones;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Features
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ISnapshotFeaturesZone>
  {
  }
}
