/*
 * Makes this namespace's components load only when the dotCover unit testing zone is active.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.Ide.Core.Highlighting.Model.MarkerTooltipBuilders.UnitTesting
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IDotCoverUnitTestingZone>
    {
    }
}
