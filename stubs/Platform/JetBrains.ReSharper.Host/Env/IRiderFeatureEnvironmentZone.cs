// Stand-in for the IDE back end's zones (JetBrains.ReSharper.Host.Env.IRiderFeatureEnvironmentZone): the environment
// of the back end that serves the front end. A plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Host.Env
{
  [ZoneDefinition]
  public interface IRiderFeatureEnvironmentZone : IZone
  {
  }
}
