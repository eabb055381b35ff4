using JetBrains.Application.Settings;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Application-wide settings of the quick-search box: whether it shows matching rows only.
  /// </summary>
  [SettingsKey(typeof(EnvironmentSettings), "Quick search in trees")]
  public class QuickSearchBoxSettings
  {
    [SettingsEntry(false, "Show matching rows only")]
    public bool FilterChecked;
  }
}
