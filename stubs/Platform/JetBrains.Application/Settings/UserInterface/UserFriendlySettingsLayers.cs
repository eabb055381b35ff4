// Stand-in for the IDE platform's settings layers
// (JetBrains.Application.Settings.UserInterface.UserFriendlySettingsLayers): the layers the user may edit and the
// default one. Plain: a list that keeps what it is given.
using JetBrains.DataFlow;

namespace JetBrains.Application.Settings.UserInterface
{
  public class UserFriendlySettingsLayers
  {
    public UserFriendlySettingsLayers(UserFriendlySettingsLayer defaultLayer)
    {
      DefaultLayer = defaultLayer;
      UserEditableLayers.Add(defaultLayer);
    }

    public UserFriendlySettingsLayer DefaultLayer { get; }
    public ListEvents<UserFriendlySettingsLayer> UserEditableLayers { get; } = new ListEvents<UserFriendlySettingsLayer>("UserEditableLayers");
  }
}
