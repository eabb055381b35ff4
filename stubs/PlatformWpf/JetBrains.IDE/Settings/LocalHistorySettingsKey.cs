// Stand-in for the IDE's local history settings (JetBrains.IDE.Settings.LocalHistorySettingsKey).
using JetBrains.Application.Settings;

namespace JetBrains.IDE.Settings
{
  [SettingsKey(typeof(EnvironmentSettings), "Local history")]
  public class LocalHistorySettingsKey
  {
    [SettingsEntry("", "The action run on a change when it is opened")] public string DefaultAction;
  }
}
