// Stand-in for the IDE platform's WPF converters (JetBrains.UI.Wpf.Converters.MarkupConverterBase): a value converter
// that XAML can also use as a markup extension (it gives itself).
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace JetBrains.UI.Wpf.Converters
{
  public abstract class MarkupConverterBase : MarkupExtension, IValueConverter
  {
    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

    public override object ProvideValue(IServiceProvider serviceProvider) => this;
  }
}
