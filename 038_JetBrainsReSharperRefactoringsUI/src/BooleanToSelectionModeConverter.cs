/*
 * Maps a bool binding source to a tree-grid SelectionMode and back, with an optional inversion
 * applied in both directions.
 */
using System;
using System.Globalization;
using JetBrains.UI.Controls.TreeGrid.Revised;
using JetBrains.UI.Wpf.Converters;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class BooleanToSelectionModeConverter : MarkupConverterBase
  {
    public BooleanToSelectionModeConverter()
    {
      // Default for the false side; the true side is fixed at FillOnlyRow.
      NonSelectedValue = SelectionMode.Disabled;
    }

    public bool Inverted { get; set; }
    public SelectionMode NonSelectedValue { get; set; }

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Null, a target type other than SelectionMode, or a non-bool value all yield null.
      if (value == null) return null;
      if (targetType != typeof(SelectionMode)) return null;

      bool result;

      if (value is bool) {
        result = (bool) value;
      }
      else return null;

      if (Inverted) result = !result;

      return result ? SelectionMode.FillOnlyRow : NonSelectedValue;
    }

    public override object ConvertBack(object value, Type targetType, object parameter,
                                       CultureInfo culture)
    {
      if (targetType != typeof (bool)) return null;

      if (!(value is SelectionMode)) return null;

      // Only FillOnlyRow reads as true, so any other mode gives false before inversion; with
      // Inverted set, Disabled converts back to true.
      bool result = (SelectionMode) value == SelectionMode.FillOnlyRow;

      if (Inverted) result = !result;

    return result;
    }
  }
}
