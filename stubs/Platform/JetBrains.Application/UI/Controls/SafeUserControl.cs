// Stand-in for the IDE platform's safe controls (JetBrains.Application.UI.Controls.SafeUserControl): a user control
// that registers itself with the UI application's control tracking while it lives.
using System.Windows.Forms;
using JetBrains.Application.UI.Components;

namespace JetBrains.Application.UI.Controls
{
  public class SafeUserControl : UserControl, ITopLevelOwner
  {
    public SafeUserControl(IUIApplication environment)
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
