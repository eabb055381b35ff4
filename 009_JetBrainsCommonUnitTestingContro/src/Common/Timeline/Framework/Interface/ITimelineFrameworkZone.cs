using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.Timeline.Framework.Interface
{
  /// <summary>
  /// The timeline snapshot framework.
  /// </summary>
  [ZoneDefinition]
  public interface ITimelineFrameworkZone : IZone
  {
  }
}
