using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.ActivityTracking
{
  /// <summary>
  /// Tracking which features are used.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCommonActivityTrackingZone : IZone
  {
  }
}
