// Stand-in for the IDE's code completion settings
// (JetBrains.ReSharper.Feature.Services.Lookup.Settings.LookupWindowSettingsKey): how the lookup window looks.
using JetBrains.Application.Settings;

namespace JetBrains.ReSharper.Feature.Services.Lookup.Settings
{
  [SettingsKey(typeof(EnvironmentSettings), "Lookup window")]
  public class LookupWindowSettingsKey
  {
    [SettingsEntry(10, "Rows shown")] public int LookupHeight;
    [SettingsEntry(false, "Highlight items added to an open list")] public bool HighlightAddedItems;
    [SettingsEntry(true, "Show which completion was invoked")] public bool ShowCompletionType;
  }
}
