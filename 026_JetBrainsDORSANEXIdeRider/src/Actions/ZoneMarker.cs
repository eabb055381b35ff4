/*
 * Marks this namespace with a zone requirement, tying its components to the Dorsanex, Rider model
 * and Rider feature zones.
 */
using DORSANEX.Plugin;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Host.Env;
using JetBrains.Rider.Model;

namespace JetBrains.DORSANEX.Ide.Rider.Actions
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IDorsanexZone>, IRequire<IRiderModelZone>, IRequire<IRiderFeatureZone>
    {
    }
}
