// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder.TemplateBuilderResult): a template made from a
// selection: the template (its text the selection's), the fields found in it and the contexts it may get. Plain: a
// data object.
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Context;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder
{
  public class TemplateBuilderResult
  {
    public TemplateBuilderResult(Template template, IEnumerable<TemplateBuilderField> fields, IEnumerable<ITemplateContext> contextCandidates)
    {
      Template = template;
      Fields = fields.ToList();
      ContextCandidates = contextCandidates.ToList();
    }

    public Template Template { get; }
    public IList<TemplateBuilderField> Fields { get; }
    public IList<ITemplateContext> ContextCandidates { get; }
  }
}
