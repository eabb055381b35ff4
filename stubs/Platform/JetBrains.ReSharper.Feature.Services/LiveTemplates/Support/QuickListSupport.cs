// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Support.QuickListSupport):
// a quick list offered where its main point is: it takes templates whose context fits.
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Context;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Support
{
  public class QuickListSupport
  {
    public QuickListSupport(ITemplateScopePoint mainPoint)
    {
      MainPoint = mainPoint;
    }

    public ITemplateScopePoint MainPoint { get; }

    /// <summary>Whether a template made for the context (none: everywhere) may be on the list.</summary>
    public virtual bool AcceptTemplateContext(ITemplateContext context) => true;

    public override string ToString() => MainPoint.PresentableShortName;
  }
}
