// Stand-in for the IDE platform's input checks (JetBrains.UI.Validation.ExplicitlyManagedValidator): a check that runs
// only when its owner asks; its message is fixed or read again at each run.
using System;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;

namespace JetBrains.UI.Validation
{
  public class ExplicitlyManagedValidator : ValidatorBase
  {
    private readonly Func<bool> myIsValid;
    private readonly Func<JetBrains.UI.RichText.RichText> myMessage;

    public ExplicitlyManagedValidator(Control control, ValidatorSeverity severity, JetBrains.UI.RichText.RichText message, Func<bool> isValid,
      IShellLocks locks, IWindowsHookManager windowsHookManager, IUIApplication environment)
      : base(control, severity, message)
    {
      myIsValid = isValid;
    }

    public ExplicitlyManagedValidator(Control control, ValidatorSeverity severity, Func<JetBrains.UI.RichText.RichText> message, Func<bool> isValid,
      IShellLocks locks, IWindowsHookManager windowsHookManager, IUIApplication environment)
      : base(control, severity, null)
    {
      myIsValid = isValid;
      myMessage = message;
    }

    public void UpdateSync() => Update();

    protected override bool Validate()
    {
      if (myMessage != null) Message = myMessage();
      return myIsValid();
    }
  }
}
