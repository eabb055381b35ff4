// Stand-in for the IDE platform's settings layers
// (JetBrains.Application.Settings.UserInterface.UserFriendlySettingsLayer): a layer of settings the user edits (this
// computer, the solution, a shared file): its name, priority and bound store. Plain: a data object.
using JetBrains.Application.Settings;
using JetBrains.DataFlow;

namespace JetBrains.Application.Settings.UserInterface
{
  public class UserFriendlySettingsLayer
  {
    public UserFriendlySettingsLayer(string displayName, double priority, bool isDefault, IContextBoundSettingsStoreLive settingsStoreContext)
    {
      DisplayName.Value = displayName;
      Priority = priority;
      IsDefault = isDefault;
      SettingsStoreContext = settingsStoreContext;
    }

    public IProperty<string> DisplayName { get; } = new Property<string>("UserFriendlySettingsLayer.DisplayName");
    public double Priority { get; }
    public bool IsDefault { get; }
    public IContextBoundSettingsStoreLive SettingsStoreContext { get; }
  }
}
