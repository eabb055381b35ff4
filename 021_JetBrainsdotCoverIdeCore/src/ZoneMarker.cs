/*
 * Ties the components in this namespace to the dotCover IDE core zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.Ide.Core
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCoverIdeCoreZone>
  {
  }
}
