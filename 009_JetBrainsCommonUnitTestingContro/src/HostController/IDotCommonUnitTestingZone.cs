using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.UnitTesting.HostController
{
  /// <summary>
  /// Running unit tests under a profiler: the host controllers of the profiling hosts.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCommonUnitTestingZone : IZone
  {
  }
}
