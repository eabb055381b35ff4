/*
 * Makes the plugin root namespace require the Rider feature environment zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Host.Env;

namespace JetBrains.dotCover.RiderPlugin
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IRiderFeatureEnvironmentZone>
  {
  }
}
