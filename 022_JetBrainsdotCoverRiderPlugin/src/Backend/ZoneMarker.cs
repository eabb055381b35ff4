/*
 * Marks the backend components as requiring the dotCover Rider plugin zone, so they load only with
 * that zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services;
using JetBrains.ReSharper.Host.Platform;
using JetBrains.ReSharper.Host.Platform.CodeInsights;

namespace JetBrains.dotCover.RiderPlugin.Backend
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCoverRiderPluginZone>
  {
  }
}
