using System;
using System.Windows.Data;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  /// <summary>
  /// Maps an enum value to true when it equals the enum member named by the string parameter, for
  /// radio-button style bindings.
  /// </summary>
  public class EnumBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
                                      System.Globalization.CultureInfo culture)
    {
      string parameterString = parameter as string;
      if (parameterString == null)
        return System.Windows.DependencyProperty.UnsetValue;

      // Values outside the enum's defined members yield UnsetValue instead of a comparison.
      if (Enum.IsDefined(value.GetType(), value) == false)
        return System.Windows.DependencyProperty.UnsetValue;

      var parameterValue = Enum.Parse(value.GetType(), parameterString);
      return parameterValue.Equals(value);
    }

    /// <summary>
    /// Checking gives back the member named by the parameter; unchecking leaves the source as it is,
    /// as another button of the group is being checked.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter,
                                          System.Globalization.CultureInfo culture)
    {
      if (Equals(value, false))
        return Binding.DoNothing;

      string parameterString = parameter as string;
      if (parameterString != null)
        return Enum.Parse(targetType, parameterString);

      return System.Windows.DependencyProperty.UnsetValue;
    }
  }
}
