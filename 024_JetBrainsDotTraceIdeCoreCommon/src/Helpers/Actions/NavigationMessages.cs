using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.JetPopupMenu;

namespace JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions
{
  public static class NavigationMessages
  {
    /// <summary>
    /// Tells the user that the active snapshot can't navigate to code, as a popup that holds only the text.
    /// </summary>
    public static void ShowResharperUnavailable(JetPopupMenus popupMenus)
    {
      var popupMenu = popupMenus.Create();
      popupMenu.NoItemsBanner = WindowlessControlAutomation.Create("Navigation to code is not available for this snapshot");
      popupMenus.ShowModal(popupMenu, JetPopupMenu.ShowWhen.SourceControlIsSelected);
    }
  }
}
