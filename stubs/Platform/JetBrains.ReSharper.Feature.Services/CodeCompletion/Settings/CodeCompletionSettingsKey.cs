// Stand-in for the IDE's code completion settings
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Settings.CodeCompletionSettingsKey).
using JetBrains.Application.Settings;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Settings
{
  [SettingsKey(typeof(EnvironmentSettings), "Code completion")]
  public class CodeCompletionSettingsKey
  {
    [SettingsEntry(true, "Match the typed text anywhere in a name")] public bool MiddleMatchingCompletion;
    [SettingsEntry(LookupListSorting.ByRelevance, "Order of the lookup list")] public LookupListSorting LookupListSorting;
  }
}
