// Stand-in for the IDE platform's settings of its user interface (UserInterfaceSettings).
using JetBrains.Application.Settings;

namespace JetBrains.Application.UI.Utils
{
  [SettingsKey(typeof(EnvironmentSettings), "User interface")]
  public class UserInterfaceSettings
  {
    [SettingsEntry(false, "Selection wraps around at the ends of lists")] public bool CyclicSelectionInLists;
  }
}
