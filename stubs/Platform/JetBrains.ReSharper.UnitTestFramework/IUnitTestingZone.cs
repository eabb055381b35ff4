// Stand-in for the IDE's unit-test framework zone (JetBrains.ReSharper.UnitTestFramework). Plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.UnitTestFramework
{
  [ZoneDefinition]
  public interface IUnitTestingZone : IZone
  {
  }
}
