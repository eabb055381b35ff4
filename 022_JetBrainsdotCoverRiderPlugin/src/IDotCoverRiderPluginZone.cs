using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.RiderPlugin
{
  /// <summary>
  /// The zone of the coverage plugin's back-end components; its activator switches it on.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCoverRiderPluginZone : IZone
  {
  }
}
