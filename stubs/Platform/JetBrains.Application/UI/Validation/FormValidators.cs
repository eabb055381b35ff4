// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation.FormValidators): the validators
// of dialog fields. Plain: holds none.
namespace JetBrains.Application.UI.Validation
{
  public class FormValidators
  {
  }
}
