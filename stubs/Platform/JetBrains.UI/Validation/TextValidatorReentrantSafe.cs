// Stand-in for the IDE platform's input checks (JetBrains.UI.Validation.TextValidatorReentrantSafe): a text check whose
// test runs under the shell's lock, as the test may read the code model.
using System;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;

namespace JetBrains.UI.Validation
{
  public class TextValidatorReentrantSafe : TextValidator
  {
    public TextValidatorReentrantSafe(Control control, ValidatorSeverity severity, JetBrains.UI.RichText.RichText message, Func<string, bool> isValid,
      IShellLocks locks, IWindowsHookManager windowsHookManager, IUIApplication environment)
      : base(control, severity, message, text =>
      {
        using (locks.UsingReadLock())
          return isValid(text);
      }, windowsHookManager, environment)
    {
    }
  }
}
