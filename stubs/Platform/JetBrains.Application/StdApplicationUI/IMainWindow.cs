// Stand-in for the IDE platform's main window (JetBrains.Application.StdApplicationUI.IMainWindow): the window that
// dialogs are parented to.
using System.Windows.Forms;

namespace JetBrains.Application.StdApplicationUI
{
  public interface IMainWindow : IWin32Window
  {
  }
}
