// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation): the base of the checks, which
// keeps the outcome of the last run and tells when it changes.
using System;
using System.Windows.Forms;
using JetBrains.UI.RichText;

namespace JetBrains.Application.UI.Validation
{
  public abstract class ValidatorBase : IValidator
  {
    protected ValidatorBase(Control control, ValidatorSeverity severity, RichText message)
    {
      Control = control;
      Severity = severity;
      Message = message;
    }

    public Control Control { get; }
    public ValidatorSeverity Severity { get; }
    public RichText Message { get; protected set; }
    public bool IsValid { get; private set; } = true;

    public event EventHandler Changed;

    protected abstract bool Validate();

    public void Update()
    {
      var valid = Validate();
      if (valid == IsValid) return;
      IsValid = valid;
      Changed?.Invoke(this, EventArgs.Empty);
    }
  }
}
