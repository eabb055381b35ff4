// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation.IValidatorProvider): a control
// that brings the checks of its input; its form's validator collects them.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Validation
{
  public interface IValidatorProvider
  {
    IEnumerable<IValidator> Validators { get; }
  }
}
