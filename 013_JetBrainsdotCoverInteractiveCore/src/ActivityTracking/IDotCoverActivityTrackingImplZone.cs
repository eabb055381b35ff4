using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.Interactive.Core.ActivityTracking
{
  /// <summary>
  /// The zone of the real usage tracker; where it is off, the no-op tracker stands in.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCoverActivityTrackingImplZone : IZone
  {
  }
}
