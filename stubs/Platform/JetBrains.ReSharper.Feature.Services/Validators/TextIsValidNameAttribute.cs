// Stand-in for the IDE's input checks (JetBrains.ReSharper.Feature.Services.Validators.TextIsValidNameAttribute): the
// text of the control in the field must be a valid name. Plain: an identifier (NamingUtil).
using System.Windows.Forms;
using JetBrains.Application.UI.Validation;
using JetBrains.ReSharper.Psi.Naming.Impl;
using JetBrains.UI.Validation;

namespace JetBrains.ReSharper.Feature.Services.Validators
{
  public class TextIsValidNameAttribute : ValidatorAttribute
  {
    public TextIsValidNameAttribute(string message, ValidatorSeverity severity) : base(message, severity)
    {
    }

    public override IValidator CreateValidator(Control control, object owner) =>
      new TextValidator(control, Severity, Message, NamingUtil.IsIdentifier, null, null);
  }
}
