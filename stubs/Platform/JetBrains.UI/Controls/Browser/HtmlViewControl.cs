// Stand-in for the IDE platform's HTML view (JetBrains.UI.Controls.Browser.HtmlViewControl): a WinForms web browser
// control of the IDE. Plain: the framework's WebBrowser (Mono has none that renders).
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;

namespace JetBrains.UI.Controls.Browser
{
  public class HtmlViewControl : WebBrowser
  {
    public HtmlViewControl(IWindowsHookManager windowsHookManager, IActionManager actionManager)
    {
    }
  }
}
