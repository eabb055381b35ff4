// Stand-in for the IDE back end's feature zone (JetBrains.ReSharper.Host.Env.IRiderFeatureZone). Plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Host.Env
{
  [ZoneDefinition]
  public interface IRiderFeatureZone : IZone
  {
  }
}
