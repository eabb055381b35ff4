/*
 * Ties this namespace's components to the local-side zone, so they load only where it is active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.Util.Shell.Remoting.Zones;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ILocalSideZone>
  {
  }
}
