// Stand-in for the IDE platform's form validation (JetBrains.Application.UI.Validation.IValidator): one check of a
// control's input, with the severity and message it gives when it fails.
using System;
using System.Windows.Forms;
using JetBrains.UI.RichText;

namespace JetBrains.Application.UI.Validation
{
  public interface IValidator
  {
    Control Control { get; }
    ValidatorSeverity Severity { get; }
    RichText Message { get; }
    bool IsValid { get; }

    /// <summary>Raised when the check's outcome changes.</summary>
    event EventHandler Changed;

    /// <summary>Runs the check again.</summary>
    void Update();
  }
}
