// Stand-in for the IDE's input checks (JetBrains.ReSharper.Feature.Services.Validators.TextIsValidNewNameAttribute):
// the text of the control in the field must be a valid new name for the declared element that the owner's named
// property holds. Plain: an identifier (NamingUtil), whatever the element's language.
using System.Windows.Forms;
using JetBrains.Application.UI.Validation;
using JetBrains.ReSharper.Psi.Naming.Impl;
using JetBrains.UI.Validation;

namespace JetBrains.ReSharper.Feature.Services.Validators
{
  public class TextIsValidNewNameAttribute : ValidatorAttribute
  {
    public TextIsValidNewNameAttribute(string message, ValidatorSeverity severity, string elementProperty) : base(message, severity)
    {
    }

    public override IValidator CreateValidator(Control control, object owner) =>
      new TextValidator(control, Severity, Message, NamingUtil.IsIdentifier, null, null);
  }
}
