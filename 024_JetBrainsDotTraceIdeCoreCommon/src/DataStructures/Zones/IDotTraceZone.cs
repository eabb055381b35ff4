using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.DotTrace.DataStructures.Zones
{
  /// <summary>
  /// The performance profiler's components.
  /// </summary>
  [ZoneDefinition]
  public interface IDotTraceZone : IZone
  {
  }
}
