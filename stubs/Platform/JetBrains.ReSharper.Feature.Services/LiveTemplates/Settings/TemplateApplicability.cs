// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings.TemplateApplicability): the kinds of templates: live,
// surround and file templates (the latter two also named by what they do).
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings
{
  public enum TemplateApplicability
  {
    Live,
    Surround,
    File,
    SURROUND_WITH = Surround,
    TEMPLATE_GENERATION = File
  }
}
