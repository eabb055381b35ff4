// Stand-in for the IDE platform's action bars (the control of
// JetBrains.Application.UI.ActionSystem.ActionBar.IActionBar): a cross-framework control whose WinForms control is the
// bar.
using System.Windows.Forms;
using JetBrains.Application.UI.UIAutomation;

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  public class ActionBarControl : EitherControl
  {
    public ActionBarControl(Control control) : base(control)
    {
    }

    public new Control Control => (Control) base.Control;
  }
}
