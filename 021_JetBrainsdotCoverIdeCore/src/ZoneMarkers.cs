using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.Ide.Core
{
  /// <summary>
  /// The zone of the coverage IDE core.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCoverIdeCoreZone : IZone
  {
  }

  /// <summary>
  /// The zone of coverage for unit tests.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCoverUnitTestingZone : IZone
  {
  }
}
