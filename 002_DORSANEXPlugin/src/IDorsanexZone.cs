using JetBrains.Application.BuildScript.Application.Zones;

namespace DORSANEX.Plugin
{
  /// <summary>
  /// The zone of the allocation analysis; its components load only where it is active.
  /// </summary>
  [ZoneDefinition]
  public interface IDorsanexZone : IZone
  {
  }
}
