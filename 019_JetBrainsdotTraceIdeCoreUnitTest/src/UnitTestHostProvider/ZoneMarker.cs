/*
 * Zone marker for the host-provider namespace. It requires the unit-testing, control-kind,
 * local-side and dotTrace zones, plus the performance snapshot management zone, which the actions'
 * marker does not list.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.UnitTesting.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.Common.Util.Shell.Remoting.Zones;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.Profiler.ProfilingSessions;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestHostProvider
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCommonUnitTestingZone>, IRequire<IDotCommonControlKindProvidersZone>,
                            IRequire<IPerformanceSnapshotManagementZone>,
                            IRequire<ILocalSideZone>,
                            IRequire<IDotTraceZone>
  {
  }
}
