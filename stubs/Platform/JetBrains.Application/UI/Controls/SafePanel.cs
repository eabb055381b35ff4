// Stand-in for the IDE platform's safe controls (JetBrains.Application.UI.Controls.SafePanel): a panel that registers
// itself with the UI application's control tracking while it lives; made without an application, it takes the shell's.
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.Application.UI.Controls
{
  public class SafePanel : Panel, ITopLevelOwner
  {
    public SafePanel() : this(Shell.Instance.GetComponent<IUIApplication>())
    {
    }

    public SafePanel(IUIApplication environment)
    {
      Environment = environment;
      SafeControlManager.Register(this, environment);
    }

    public IUIApplication Environment { get; }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      SafeControlManager.ControlDisposed(this, disposing, Environment);
    }

    bool ITopLevelOwner.GetTopLevel() => GetTopLevel();
  }
}
