// Stand-in for the IDE platform's controls (JetBrains.Application.UI.Controls.SafePanel): a WinForms panel of the
// IDE's UI application.
using System.Windows.Forms;
using JetBrains.Application.UI.Components;

namespace JetBrains.Application.UI.Controls
{
  public class SafePanel : Panel
  {
    public SafePanel(IUIApplication environment)
    {
      Environment = environment;
    }

    public IUIApplication Environment { get; }
  }
}
