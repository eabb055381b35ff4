// Stand-in for the IDE platform's dialogs (JetBrains.UI.Controls.OwnedForm): a form shown over an owner window (the
// IDE's main window). Plain: the owner is kept; Show shows the form owned by it when the owner is a form.
using System.Windows.Forms;

namespace JetBrains.UI.Controls
{
  public class OwnedForm : Form
  {
    public OwnedForm(IWin32Window ownerWindow)
    {
      OwnerWindow = ownerWindow;
    }

    public IWin32Window OwnerWindow { get; }

    public new void Show()
    {
      if (Owner == null && OwnerWindow is Form owner && owner != this) Owner = owner;
      base.Show();
    }
  }
}
