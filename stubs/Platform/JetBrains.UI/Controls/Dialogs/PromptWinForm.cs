// Stand-in for the IDE platform's dialogs (JetBrains.UI.Controls.Dialogs.PromptWinForm): a WinForms dialog asking for
// a value, checked by a validator (its message, null when valid); OK is enabled only for a valid value.
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;

namespace JetBrains.UI.Controls.Dialogs
{
  public class PromptWinForm : Form
  {
    private readonly Func<string, string> myValidator;
    private readonly TextBox myTextBox;
    private readonly Label myError;
    private readonly Button myOk;

    public PromptWinForm(IWin32Window owner, string title, string prompt, string initialValue, Func<string, string> validator,
      IWindowsHookManager windowsHookManager, FormValidators formValidators, IUIApplication application)
    {
      myValidator = validator;
      Text = title;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MinimizeBox = MaximizeBox = ShowInTaskbar = false;
      ClientSize = new Size(320, 110);
      var label = new Label { Text = prompt, Location = new Point(8, 8), AutoSize = true };
      myTextBox = new TextBox { Name = "Value", Text = initialValue, Location = new Point(8, 28), Width = 304 };
      myError = new Label { ForeColor = Color.Red, Location = new Point(8, 54), Width = 304 };
      myOk = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 78) };
      var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 78) };
      Controls.AddRange(new Control[] { label, myTextBox, myError, myOk, cancel });
      AcceptButton = myOk;
      CancelButton = cancel;
      myTextBox.TextChanged += (sender, args) => Validate();
      Validate();
    }

    public string Value => myTextBox.Text;

    private new void Validate()
    {
      var error = myValidator?.Invoke(myTextBox.Text);
      myError.Text = error ?? "";
      myOk.Enabled = error == null;
    }
  }
}
