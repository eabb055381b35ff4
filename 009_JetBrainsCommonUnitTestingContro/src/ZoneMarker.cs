/*
 * Declares the zones this assembly needs, so its components load only where the
 * control-kind-provider, unit testing and PSI features zones are active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.Common.UnitTesting.ControlKindProviders
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IDotCommonControlKindProvidersZone>, IRequire<IUnitTestingZone>,
        IRequire<PsiFeaturesImplZone>
    {
    }
}
