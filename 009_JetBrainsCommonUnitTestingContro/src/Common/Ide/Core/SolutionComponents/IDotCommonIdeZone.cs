using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.Ide.Core.SolutionComponents
{
  /// <summary>
  /// The zone of the family's common IDE core; the solution components of the parts built on it require it.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCommonIdeZone : IZone
  {
  }
}
