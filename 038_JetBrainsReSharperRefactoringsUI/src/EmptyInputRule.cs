/*
 * Checks a bound name value for WPF input validation: null fails as a required value, an empty
 * string fails, a value that NamingUtil.IsIdentifier rejects fails, and anything else is valid
 * with no error content.
 */
using System.Globalization;
using System.Windows.Controls;
using JetBrains.ReSharper.Psi.Naming.Impl;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class EmptyInputRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      if (value != null)
      {
        var input = value as string;
        if (input != null && input.Length == 0)
        {
          return new ValidationResult(false, "Name can not be an empty string");
        }
        // A non-null value that is not a string reaches this check as null, because the as-cast
        // above yields null.
        if (!NamingUtil.IsIdentifier(input))
        {
          return new ValidationResult(false, "Name is not a valid identifier");
        }
        return new ValidationResult(true, null);
      }
      return new ValidationResult(false, "Validation error. Name required.");
    }
  }
}
