// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Storages.StoragesLegacyHacks): the storage descriptor of each
// kind of template, with the text a new template starts with.
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Storages
{
  public class StoragesLegacyHacks
  {
    public TemplatesStorageDescriptor GetDescriptor(TemplateApplicability applicability) => new TemplatesStorageDescriptor(applicability);
  }
}
