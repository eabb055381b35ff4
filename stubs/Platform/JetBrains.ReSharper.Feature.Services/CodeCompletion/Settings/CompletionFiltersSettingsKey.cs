// Stand-in for the IDE's code completion settings
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Settings.CompletionFiltersSettingsKey).
using JetBrains.Application.Settings;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Settings
{
  [SettingsKey(typeof(EnvironmentSettings), "Completion filters")]
  public class CompletionFiltersSettingsKey
  {
    [SettingsEntry(true, "Show the filters bar")] public bool ShowFilters;
    [SettingsEntry(true, "Filter the list")] public bool EnableFilters;
  }
}
