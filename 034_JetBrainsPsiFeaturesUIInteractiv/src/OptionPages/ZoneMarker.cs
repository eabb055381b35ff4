/*
 * Makes these option pages require the code-editing options page zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services.OptionPages;

namespace JetBrains.Psi.Features.UIInteractive.Core.OptionPages
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<ICodeEditingOptionsPageImplZone>
    {
    }
}
