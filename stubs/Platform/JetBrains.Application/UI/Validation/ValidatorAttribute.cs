// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation): a check declared on a control
// field; the form's validator makes it for the field's control, with the field's owner at hand.
using System;
using System.Windows.Forms;

namespace JetBrains.Application.UI.Validation
{
  [AttributeUsage(AttributeTargets.Field)]
  public abstract class ValidatorAttribute : Attribute
  {
    protected ValidatorAttribute(string message, ValidatorSeverity severity)
    {
      Message = message;
      Severity = severity;
    }

    public string Message { get; }
    public ValidatorSeverity Severity { get; }

    public abstract IValidator CreateValidator(Control control, object owner);
  }
}
