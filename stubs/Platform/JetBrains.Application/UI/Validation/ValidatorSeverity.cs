// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation.ValidatorSeverity): how bad a
// failed check is; a form can go on up to Warning.
namespace JetBrains.Application.UI.Validation
{
  public enum ValidatorSeverity
  {
    None,
    Warning,
    Error,
    ERROR = Error
  }
}
