/*
 * A zone marker that requires DiagrammingZone for this namespace.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Diagramming
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<DiagrammingZone>
  {
  }
}
