// Stand-in for the IDE front end's protocol model zone (JetBrains.Rider.Model.IRiderModelZone). Plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Rider.Model
{
  [ZoneDefinition]
  public interface IRiderModelZone : IZone
  {
  }
}
