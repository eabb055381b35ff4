// Stand-in for the IDE's live templates (JetBrains.ReSharper.Feature.Services.LiveTemplates.Context.ITemplateContext):
// where in code a template made from a selection is available.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Context
{
  public interface ITemplateContext
  {
    string Description { get; }
  }
}
