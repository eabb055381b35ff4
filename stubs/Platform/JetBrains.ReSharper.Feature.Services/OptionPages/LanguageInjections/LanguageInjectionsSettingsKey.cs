// Stand-in for the IDE's language injection settings
// (JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections.LanguageInjectionsSettingsKey): one entry an
// injection provider, by index: its id and whether it is on.
using JetBrains.Application.Settings;

namespace JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections
{
  [SettingsIndexedKey(typeof(EnvironmentSettings), "Language injections", typeof(int))]
  public class LanguageInjectionsSettingsKey
  {
    [SettingsEntry("", "The provider's id")] public string Guid;
    [SettingsEntry(true, "Whether the provider injects")] public bool Enabled;
  }
}
