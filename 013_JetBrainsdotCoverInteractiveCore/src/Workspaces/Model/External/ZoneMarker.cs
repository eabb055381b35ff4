/*
 * Marks the components in this namespace as requiring the dotCover external workspace zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.ClientCore.Workspaces;

namespace JetBrains.dotCover.Interactive.Core.Workspaces.Model.External
{
  [ZoneMarker]
  public class ZoneMarker: IRequire<IDotCoverExternalWorkspaceZone>
  {
  }
}
