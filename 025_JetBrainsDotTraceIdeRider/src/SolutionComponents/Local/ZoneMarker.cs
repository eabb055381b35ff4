/*
 * Restricts this namespace's components to the zone that needs ILocalSideZone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.Util.Shell;
using JetBrains.Common.Util.Shell.Remoting.Zones;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local;

[ZoneMarker]
public class ZoneMarker : IRequire<ILocalSideZone>
{
}
