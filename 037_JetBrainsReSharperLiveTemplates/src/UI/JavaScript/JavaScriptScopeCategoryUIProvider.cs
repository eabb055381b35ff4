/*
 * Creates the JavaScript scope options panel for a template scope point, and returns null for any
 * point that is not an InJavaScriptFile, so no panel is made for it.
 */
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.LiveTemplates.JavaScript.LiveTemplates;

namespace JetBrains.ReSharper.LiveTemplates.UI.JavaScript
{
    [ScopeCategoryUIProvider]
    public class JavaScriptScopeCategoryUIProvider : JavaScriptScopeCategoryUIProviderBase
    {
        public override IScopeOptionsUIBase CreateUI(ITemplateScopePoint point)
        {
            var csPoint = point as InJavaScriptFile;
            if (csPoint == null)
                return null;
            return new JavaScriptScopeConfig(csPoint);
        }
    }
}
