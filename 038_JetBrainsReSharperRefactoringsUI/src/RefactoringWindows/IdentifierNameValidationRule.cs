/*
 * WPF validation rule that accepts a bound value only when its string form passes
 * NamingUtil.IsIdentifier, and otherwise reports a fixed error message.
 */
using JetBrains.ReSharper.Psi.Naming.Impl;
using JetBrains.Util;
using System.Globalization;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public class IdentifierNameValidationRule : ValidationRule
  {
    private const string INVALID_IDENTIFIER_MESSAGE =
      "New name should be valid identifier";

    /// <summary>
    /// The rule runs on the converted proposed value, and the true argument makes it also validate
    /// when the target is updated.
    /// </summary>
    public IdentifierNameValidationRule() : base(ValidationStep.ConvertedProposedValue, true)
    {
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // A null value is treated as a broken precondition rather than as an invalid name.
      Assertion.AssertNotNull(value, "value == null");
      var isIdentifier = NamingUtil.IsIdentifier(value.ToString());
      return new ValidationResult(isIdentifier, INVALID_IDENTIFIER_MESSAGE);
    }
  }
}
