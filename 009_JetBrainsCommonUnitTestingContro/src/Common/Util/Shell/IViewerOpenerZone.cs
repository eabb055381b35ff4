using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Common.Util.Shell
{
  /// <summary>
  /// Opening snapshots in their viewers.
  /// </summary>
  [ZoneDefinition]
  public interface IViewerOpenerZone : IZone
  {
  }
}
