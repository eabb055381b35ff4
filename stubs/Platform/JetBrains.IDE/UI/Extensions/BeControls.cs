// Stand-in for the IDE's helpers that build the front end's controls (JetBrains.IDE.UI.Extensions: BeControls,
// the control extensions, BeMargins, BeControlSizes). Plain: each helper makes the control with what it is given;
// a helper that decorates a control (margin, size, toolbar) sets that on it and returns it.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.UI.Icons;

namespace JetBrains.IDE.UI.Extensions
{
  public static class BeControls
  {
    public static BeLabel GetHeader(string text) => new BeLabel(text, true);

    public static BeSpanGrid GetSpanGrid(string columns) => new BeSpanGrid(columns);

    public static BeGrid GetEmptyGrid(GridOrientation orientation) => new BeGrid(orientation);

    public static BeIcon GetIcon(IconId icon, IconHostBase iconHost) => new BeIcon(iconHost.Transform(icon));

    public static BeButton GetButton(BeControl content, Lifetime lifetime, Action action, string tooltip) =>
      new BeButton(content, lifetime, action, tooltip);
  }

  public static class BeControlsEx
  {
    public static BeLabel GetBeLabel(this string text) => new BeLabel(text);

    public static BeRichText GetRichText(this string text) => new BeRichText(text);

    public static T WithMargin<T>(this T control, BeMargin margin) where T : BeControl
    {
      control.Margin = margin;
      return control;
    }

    public static T WithFixedSize<T>(this T control, BeControlSize size) where T : BeControl
    {
      control.FixedSize = size;
      return control;
    }

    public static BeGrid InToolbar(this BeGrid grid)
    {
      grid.IsToolbar = true;
      return grid;
    }

    public static BeGrid AddElements(this BeGrid grid, params (BeControl Control, BeSizingType Size)[] elements)
    {
      foreach (var element in elements)
        grid.AddItem(element.Control, element.Size);
      return grid;
    }

    /// <summary>The control with a label before it (or above it).</summary>
    public static BeGrid WithDescription(this BeControl control, string description, Lifetime lifetime, GridOrientation orientation) =>
      new BeGrid(orientation).AddItem(description.GetBeLabel()).AddItem(control, BeSizingType.Fill);

    public static BeGrid WithDescription(this BeControl control, string description, Lifetime lifetime) =>
      control.WithDescription(description, lifetime, GridOrientation.Horizontal);

    /// <summary>A radio group whose options are the values as presented; selecting one sets the property.</summary>
    public static BeRadioGroup GetBeRadioGroup<T>(this IProperty<T> property, Lifetime lifetime, string description, IList<T> values, Func<T, string> present) =>
      new BeRadioGroup(description, values.Select(present).ToList(), () => values.IndexOf(property.Value), index => property.Value = values[index]);

    public static BeTextBox GetBeTextBox(this IProperty<string> property, Lifetime lifetime, bool isReadOnly, Validation.ValidationStyle validationStyle) =>
      new BeTextBox(property, isReadOnly);
  }

  public static class BeMargins
  {
    public static BeMargin Create(params (BeMarginType Type, int Value)[] items) =>
      new BeMargin(Array.ConvertAll(items, item => new BeMarginItem(item.Type, item.Value)));
  }

  public static class BeControlSizes
  {
    public static BeControlSize GetSize(BeControlSizeType width, BeControlSizeType height) => new BeControlSize(width, height);
  }
}
