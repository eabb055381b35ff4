/*
 * A WPF value converter that returns the string "#000000" for any ITypeElement and null for every
 * other value, including null; ConvertBack always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Features.Diagramming
{
  public class SourceDefaultValueConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is ITypeElement))
        return null;
      return "#000000";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
