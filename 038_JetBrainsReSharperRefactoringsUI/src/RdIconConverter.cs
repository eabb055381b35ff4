/*
 * Converts a model Icon to whatever the shell's icon host produces from it; non-Icon values and
 * all back-conversions give null.
 */
using System;
using System.Windows.Data;
using JetBrains.Annotations;
using JetBrains.ReSharper.Feature.Services.UI;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Rider.Model;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class RdIconConverter : IValueConverter
  {
    private readonly IconHostBase myIconHost;

    public RdIconConverter()
    {
      // The icon host is taken from the shell once, at construction, and reused for every
      // conversion.
      myIconHost = Shell.Instance.GetComponent<IconHostBase>();
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var icon = value as Icon;
      if (icon == null)
        return null;
      return myIconHost.UnTransform(icon);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
  }
}
