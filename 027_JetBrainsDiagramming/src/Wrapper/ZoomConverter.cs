/*
 * Binding converter between a zoom factor and its base-1.2 logarithm, so each step of one scales
 * the zoom by 1.2.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JetBrains.Diagramming.Wrapper {
  [ValueConversion(typeof(double), typeof(double))]
  public class ZoomConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Example: a zoom of 1.44 converts to 2, and ConvertBack of 2 gives 1.44.
      double zoom = (double)value;
      return Math.Log(zoom, 1.2);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return Math.Pow(1.2, (double)value);
    }
  }
}
