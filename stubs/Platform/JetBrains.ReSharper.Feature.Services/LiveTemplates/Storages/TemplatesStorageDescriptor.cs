// Stand-in for the IDE's live templates (the storage descriptor of a kind of template,
// JetBrains.ReSharper.Feature.Services.LiveTemplates.Storages): a new template's text, with the $END$ mark where the
// caret goes.
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Storages
{
  public class TemplatesStorageDescriptor
  {
    public TemplatesStorageDescriptor(TemplateApplicability applicability)
    {
      Applicability = applicability;
    }

    public TemplateApplicability Applicability { get; }

    public string DefaultTemplateText => Applicability == TemplateApplicability.Surround ? "$SELECTION$$END$" : "$END$";
  }
}
