// Stand-in for the IDE platform's input checks (JetBrains.UI.Validation.TextValidator): the text of a control must pass
// a test; the check runs again when the text changes.
using System;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;

namespace JetBrains.UI.Validation
{
  public class TextValidator : ValidatorBase
  {
    private readonly Func<string, bool> myIsValid;

    public TextValidator(Control control, ValidatorSeverity severity, JetBrains.UI.RichText.RichText message, Func<string, bool> isValid,
      IWindowsHookManager windowsHookManager, IUIApplication environment)
      : base(control, severity, message)
    {
      myIsValid = isValid;
      control.TextChanged += (sender, args) => Update();
    }

    protected override bool Validate() => myIsValid(Control.Text);
  }
}
