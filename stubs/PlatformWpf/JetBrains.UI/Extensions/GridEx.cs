// Stand-in for the IDE platform's WPF helpers (JetBrains.UI.Extensions: grids): rows and columns given by their
// heights and widths ("Auto", "*", pixels), an element put in a cell, a child added in a new row. A cross-framework
// control is hosted: its WPF element as it is, a WinForms control in a WindowsFormsHost.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using JetBrains.Application.UI.UIAutomation;

namespace JetBrains.UI.Extensions
{
  public static class GridEx
  {
    public static Grid Rows(this Grid grid, params string[] heights)
    {
      foreach (var height in heights)
        grid.RowDefinitions.Add(new RowDefinition { Height = Length(height) });
      return grid;
    }

    public static Grid Cols(this Grid grid, params string[] widths)
    {
      foreach (var width in widths)
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = Length(width) });
      return grid;
    }

    public static T InGrid<T>(this T element, int row, int column, int columnSpan = 1) where T : UIElement
    {
      Grid.SetRow(element, row);
      Grid.SetColumn(element, column);
      Grid.SetColumnSpan(element, columnSpan);
      return element;
    }

    public static void AddChild(this Panel panel, UIElement child) => panel.Children.Add(child);

    /// <summary>Adds a row of the height (null: Auto) holding the child.</summary>
    public static void AddRowChild(this Grid grid, string height, object child)
    {
      grid.RowDefinitions.Add(new RowDefinition { Height = Length(height ?? "Auto") });
      var element = ToElement(child);
      Grid.SetRow(element, grid.RowDefinitions.Count - 1);
      grid.Children.Add(element);
    }

    private static UIElement ToElement(object child)
    {
      var control = child is EitherControl either ? either.Element : child;
      return control as UIElement ?? new WindowsFormsHost { Child = (System.Windows.Forms.Control) control };
    }

    private static GridLength Length(string text)
    {
      if (text == "Auto") return GridLength.Auto;
      if (text.EndsWith("*")) return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*')), GridUnitType.Star);
      return new GridLength(double.Parse(text));
    }
  }
}
