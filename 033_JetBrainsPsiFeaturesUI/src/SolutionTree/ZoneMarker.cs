/*
 * Marks this namespace's components as requiring the project model zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ProjectModel;

namespace JetBrains.Psi.Features.UI.SolutionTree
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IProjectModelZone> { }
}
