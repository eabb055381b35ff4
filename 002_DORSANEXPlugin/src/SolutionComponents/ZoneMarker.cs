/*
 * Makes the components in this namespace depend on both the DORSANEX zone and the project-model
 * zone.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ProjectModel;

namespace DORSANEX.Plugin.SolutionComponents
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IDorsanexZone>, IRequire<IProjectModelZone>
    {
    }
}
