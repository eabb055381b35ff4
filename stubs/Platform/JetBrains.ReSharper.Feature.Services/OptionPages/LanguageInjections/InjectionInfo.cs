// Stand-in for the IDE's language injection options
// (JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections.InjectionInfo): an injection provider's id and
// whether it is on.
namespace JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections
{
  public class InjectionInfo
  {
    public InjectionInfo(string guid, bool isEnabled)
    {
      Guid = guid;
      IsEnabled = isEnabled;
    }

    public string Guid { get; }
    public bool IsEnabled { get; set; }
  }
}
