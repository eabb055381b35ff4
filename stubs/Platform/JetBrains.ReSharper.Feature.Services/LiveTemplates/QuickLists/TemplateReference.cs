// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists.TemplateReference): a template as a quick list refers
// to it, by its id.
using System;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists
{
  public class TemplateReference
  {
    public TemplateReference(Template template) : this(template.UID)
    {
    }

    public TemplateReference(Guid uid)
    {
      UID = uid;
    }

    public Guid UID { get; }

    public override bool Equals(object obj) => obj is TemplateReference other && other.UID == UID;
    public override int GetHashCode() => UID.GetHashCode();
  }
}
