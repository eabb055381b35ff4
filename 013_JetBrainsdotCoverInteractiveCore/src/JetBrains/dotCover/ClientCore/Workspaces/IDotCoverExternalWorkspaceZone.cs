using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.ClientCore.Workspaces
{
  /// <summary>
  /// The zone where coverage workspaces live in an external host process.
  /// </summary>
  [ZoneDefinition]
  public interface IDotCoverExternalWorkspaceZone : IZone
  {
  }
}
