/*
 * Supplies two attached properties that stretch GridView columns to fill a ListView. Stretch marks
 * individual GridViewColumns, and IsStretched goes on the ListView itself. When IsStretched is
 * coerced, the ListView's Loaded and SizeChanged events are hooked. On each event, the width left
 * after the unmarked columns is split evenly among the marked ones. Both coercion callbacks throw
 * if the property is placed on the wrong element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class ResizeColumnsBehaviour : DependencyObject
  {
    /// <summary>
    /// Defaults to false, so a column only takes a share of the leftover width when Stretch is set
    /// to true on it.
    /// </summary>
    public static readonly DependencyProperty StretchProperty =
      DependencyProperty.RegisterAttached("Stretch", typeof(bool), typeof(ResizeColumnsBehaviour),
        new UIPropertyMetadata(false, null, OnCoerceStretch));

    public static readonly DependencyProperty IsStretchedProperty =
      DependencyProperty.RegisterAttached("IsStretched", typeof(bool), typeof(ResizeColumnsBehaviour),
        new UIPropertyMetadata(true, null, OnCoerceStretched));

    public static bool GetStretch(DependencyObject obj)
    {
      return (bool) obj.GetValue(StretchProperty);
    }

    public static void SetStretch(DependencyObject obj, bool value)
    {
      obj.SetValue(StretchProperty, value);
    }

    /// <summary>
    /// Only checks the target type; the value passes through unchanged.
    /// </summary>
    public static object OnCoerceStretch(DependencyObject source, object value)
    {
      var control = source as GridViewColumn;

      if (control == null)
        throw new ArgumentException("This property may only be used on GridViewColumns");

      return value;
    }

    public static bool GetIsStretched(DependencyObject obj)
    {
      return (bool) obj.GetValue(IsStretchedProperty);
    }

    public static void SetIsStretched(DependencyObject obj, bool value)
    {
      obj.SetValue(IsStretchedProperty, value);
    }

    public static object OnCoerceStretched(DependencyObject source, object value)
    {
      var listView = source as ListView;

      if (listView == null)
        throw new ArgumentException("This property may only be used on ListViews");

      // The handlers are attached whenever the property is coerced on a ListView, whatever the
      // bool value is.
      listView.Loaded += OnListViewLoaded;
      listView.SizeChanged += OnListViewSizeChanged;

      return value;
    }

    private static void OnListViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
      var listView = (ListView) sender;
      // SizeChanged can arrive before the ListView is loaded; those calls are skipped, and the
      // Loaded handler does the first layout pass.
      if (listView.IsLoaded)
        SetColumnWidths(listView);
    }

    private static void OnListViewLoaded(object sender, RoutedEventArgs e)
    {
      var listView = (ListView) sender;
      SetColumnWidths(listView);
    }

    private static void SetColumnWidths([NotNull] ListView listView)
    {
      var sum = 0.0;

      var gridView = listView.View as GridView;
      if (gridView != null)
      {
        // Fixed columns contribute their current rendered width, not their declared Width.
        sum += NotResizedColumns(gridView).Sum(column => column.ActualWidth);

        var resizedColumns = ResizedColumns(gridView);
        if (resizedColumns != null)
        {
          // If no column is marked, the loop below never runs, so a zero count never reaches the
          // division.
          var count = resizedColumns.Count();
          foreach (var column in resizedColumns)
          {
            // Example: a 500-wide ListView with fixed columns of 100 and 150 and two stretched
            // columns gives (500 - 250) / 2 = 125 each; if the fixed columns exceed the width,
            // Math.Max clamps to 0 and stretched columns get width 0.
            var remainingSpace = Math.Max(0.0, listView.ActualWidth - sum) / count;

            if (remainingSpace >= 0)
              column.Width = remainingSpace;
          }
        }
      }
    }

    private static IEnumerable<GridViewColumn> ResizedColumns(GridView gridView)
    {
      // Compares the boxed attached value with true, so only columns whose Stretch is true are
      // returned.
      return gridView.Columns
        .Where(t => t.GetValue(StretchProperty).Equals(true));
    }

    private static IEnumerable<GridViewColumn> NotResizedColumns(GridView gridView)
    {
      return gridView.Columns
        .Where(t => t.GetValue(StretchProperty).Equals(false));
    }
  }
}
