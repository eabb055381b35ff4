// Stand-in for the IDE platform's main window helpers (JetBrains.UI.StdApplicationUI.IMainWindowEx): the window a
// dialog is parented to: the main window's active window, here the main window itself.
using System.Windows.Forms;
using JetBrains.Application.StdApplicationUI;

namespace JetBrains.UI.StdApplicationUI
{
  public static class IMainWindowEx
  {
    public static IWin32Window TryGetActiveWindow(this IMainWindow mainWindow) => mainWindow;
  }
}
