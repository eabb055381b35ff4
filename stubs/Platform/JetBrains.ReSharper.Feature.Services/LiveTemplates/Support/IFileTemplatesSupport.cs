// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Support.IFileTemplatesSupport): a language's support of file
// templates: its quick list.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Support
{
  public interface IFileTemplatesSupport
  {
    QuickListSupport QuickListSupport { get; }
  }
}
