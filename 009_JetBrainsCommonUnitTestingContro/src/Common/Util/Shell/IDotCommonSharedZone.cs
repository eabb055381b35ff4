using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.Util.Shell
{
  /// <summary>
  /// The shell components shared by the profiler and coverage products.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCommonSharedZone : IZone
  {
  }
}
