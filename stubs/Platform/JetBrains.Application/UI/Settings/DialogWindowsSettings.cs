// Stand-in for the IDE platform's settings (JetBrains.Application.UI.Settings.DialogWindowsSettings): the settings key
// under which dialogs keep their layout.
using JetBrains.Application.Settings;

namespace JetBrains.Application.UI.Settings
{
  [SettingsKey(typeof(EnvironmentSettings), "Dialog windows")]
  public class DialogWindowsSettings
  {
  }
}
