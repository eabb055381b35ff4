// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation.IFormValidator): the checks of
// one form and the worst severity among those that fail.
using System;
using System.Collections.Generic;

namespace JetBrains.Application.UI.Validation
{
  public interface IFormValidator
  {
    /// <summary>Checks added by hand, beside those the form's controls bring.</summary>
    IList<IValidator> Validators { get; }

    ValidatorSeverity Severity { get; }

    /// <summary>The checks that fail now.</summary>
    IEnumerable<IValidator> Failed { get; }

    event EventHandler SeverityChanged;

    /// <summary>Collects the checks of the form's controls, runs them all and works out the severity.</summary>
    void Update();
  }
}
