// Stand-in for the IDE back end's product zone (JetBrains.ReSharper.Host.Product.IRiderProductEnvironmentZone): on
// when the back end runs as the IDE's product. Plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Host.Product
{
  [ZoneDefinition]
  public interface IRiderProductEnvironmentZone : IZone
  {
  }
}
