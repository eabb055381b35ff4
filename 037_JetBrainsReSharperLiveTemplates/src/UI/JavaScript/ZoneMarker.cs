/*
 * Declares that the components in this namespace require the JavaScript language zone to be
 * active.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.JavaScript;

namespace JetBrains.ReSharper.LiveTemplates.UI.JavaScript
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<ILanguageJavaScriptZone>
    { }
}
