// Stand-in for the IDE platform's main window (JetBrains.UI.StdApplicationUI.IMainWindowEx): the window dialogs are
// parented to. Plain: the main window itself (none when there is no main window).
using System.Windows.Forms;
using JetBrains.Application.StdApplicationUI;

namespace JetBrains.UI.StdApplicationUI
{
  public static class IMainWindowEx
  {
    public static IWin32Window TryGetActiveWindow(this IMainWindow mainWindow) => mainWindow;

    public static IWin32Window GetActiveWindow(this IMainWindow mainWindow) => mainWindow;
  }
}
