// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.LiveTemplates.LiveTemplatesManager): expands templates in
// editors. Plain: holds nothing.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.LiveTemplates
{
  public class LiveTemplatesManager
  {
  }
}
