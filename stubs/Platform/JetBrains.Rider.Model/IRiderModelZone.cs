// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.IRiderModelZone): the zone of the front end's
// model. A plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Rider.Model
{
  public interface IRiderModelZone : IZone
  {
  }
}
