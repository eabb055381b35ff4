/*
 * One-way converter yielding true when the bound value is null and false otherwise; converting
 * back always throws InvalidOperationException.
 */
using System;
using System.Windows.Data;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class IsNullConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value == null;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
    {
      throw new InvalidOperationException("IsNullConverter can only be used OneWay.");
    }
  }
}
