// Stand-in for the IDE back end's zone of the features it serves to the front end
// (JetBrains.ReSharper.Host.Env.IRiderFeatureZone). A plain marker.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.ReSharper.Host.Env
{
  [ZoneDefinition]
  public interface IRiderFeatureZone : IZone
  {
  }
}
