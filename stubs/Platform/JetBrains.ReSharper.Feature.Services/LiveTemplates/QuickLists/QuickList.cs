// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists.QuickList): the
// templates of a quick list (the New From Template menu), by reference.
using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists
{
  public class QuickList
  {
    public QuickList(string uid)
    {
      UID = uid;
    }

    public string UID { get; }
    public List<TemplateReference> TemplateReferences { get; } = new List<TemplateReference>();

    public bool Contains(TemplateReference reference) => TemplateReferences.Contains(reference);

    public void Add(Template template)
    {
      if (!Contains(new TemplateReference(template))) TemplateReferences.Add(new TemplateReference(template));
    }
  }
}
