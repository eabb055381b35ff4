using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.SystemModulesOptionsManager
{
  /// <summary>
  /// The options of which modules count as system code.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCommonSystemModulesZone : IZone
  {
  }
}
