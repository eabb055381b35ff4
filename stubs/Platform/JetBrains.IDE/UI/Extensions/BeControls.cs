// Stand-in for the IDE's front-end helpers (JetBrains.IDE.UI.Extensions.BeControls, the creation extensions,
// BeControlSizes): make the front end's controls and bind them to the back end's values. Plain controls (see BeControl.cs); the bindings
// work: a bound control follows its source for as long as the given lifetime lives.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.UI.Icons;

namespace JetBrains.IDE.UI.Extensions
{
  /// <summary>
  /// BeControls builds front-end controls directly. BeCreationExtensions adds fluent setters that
  /// return the same control, so calls can be chained, and the bindings between back-end properties
  /// and controls. FlowIntoRd advises the source so that the target follows it. The two-way
  /// bindings pair that with advice from the control's own property back to the source, and both
  /// stop when the lifetime ends. GetBeTree makes each content root under SequentialLifetimes, so a
  /// new source value ends the previous root's lifetime before the next root is created.
  /// SetSingleSelection clears the other buttons when one becomes checked. ToModel maps each
  /// rich-text part to Bold if it is bold, else Italic, else Regular, so a part that is both bold
  /// and italic becomes Bold.
  /// </summary>
  public static class BeControls
  {
    public static BeGrid GetEmptyGrid(GridOrientation orientation = GridOrientation.Vertical, BeMarginType? spacing = null) =>
      new BeGrid(orientation) {Spacing = spacing};

    public static BeGrid GetGrid(GridOrientation orientation, params (BeControl, BeSizingType)[] elements) =>
      GetEmptyGrid(orientation).AddElements(elements);

    public static BeGrid GetAutoGrid(GridOrientation orientation) => GetEmptyGrid(orientation);

    public static BeSpanGrid GetSpanGrid(string columns, BeMarginType? spacing = null) => new BeSpanGrid(columns, spacing);

    public static BeRichText GetRichText() => new BeRichText(new RichTextModel(new List<RichStringModel>()));

    public static BeLabel GetBeLabel(string text) => new BeLabel(text);

    public static BeHeader GetHeader(string text) => new BeHeader(text);

    public static BeIcon GetIcon(IconId iconId, IconHostBase iconHost) => new BeIcon(iconHost.Transform(iconId));

    public static BeIndefiniteProgress GetIndefiniteProgress() => new BeIndefiniteProgress();

    public static BeActionButton GetActionButton(string actionGroupId, string actionId) => new BeActionButton(actionGroupId, actionId);

    public static BeButton GetButton(string text, Lifetime lifetime, Action onClick) => GetButton(new BeLabel(text), lifetime, onClick);

    public static BeButton GetButton(BeControl content, Lifetime lifetime, Action onClick, string tooltip = null)
    {
      var button = new BeButton(content);
      button.Tooltip.Value = tooltip;
      button.Click.Advise(lifetime, _ => onClick());
      return button;
    }

    public static BeToggleButton GetToggleButton(BeIcon icon, Lifetime lifetime, string tooltip)
    {
      var button = new BeToggleButton(icon);
      button.Tooltip.Value = tooltip;
      return button;
    }

    public static BeCheckbox GetCheckBox(string text, string controlId, Lifetime lifetime, bool enabled, bool value)
    {
      var checkBox = new BeCheckbox(text, value);
      checkBox.ControlId.Value = controlId;
      checkBox.Enabled.Value = enabled;
      return checkBox;
    }

    public static BeRadioButton GetRadioButton(string text, bool value) => new BeRadioButton(text, value);

    /// <summary>A choice of the items, each shown by the presenter; choosing one calls onSelected with it.</summary>
    public static BeComboBox GetComboBox(Lifetime lifetime, IEnumerable<object> items, Func<Lifetime, object, ListNodeProperties, BeControl> presenter,
      object selected, string id, Action<object> onSelected)
    {
      var list = items.ToList();
      var comboBox = new BeComboBox(list, list.Select(item => presenter(lifetime, item, new ListNodeProperties(lifetime))).ToList(), selected);
      comboBox.ControlId.Value = id;
      comboBox.Selected.Change.Advise(lifetime, onSelected);
      return comboBox;
    }
  }

  public static class BeCreationExtensions
  {
    public static RichTextModel ToModelRichText(RichStringModel part) => new RichTextModel(new List<RichStringModel> {part});

    public static BeLabel GetBeLabel(this string text, IconModel icon = null, bool isMultiline = false) => new BeLabel(text, icon, isMultiline);

    public static BeRichText GetRichText(this string text) => ToModelRichText(new RichStringModel(text)).GetBeRichText();

    public static BeRichText GetBeRichText(this RichTextModel text, IconModel icon = null, bool isMultiline = false)
    {
      var richText = new BeRichText(text, isMultiline);
      richText.Icon.Value = icon;
      return richText;
    }

    public static BeRichText GetBeRichText(this JetBrains.UI.RichText.RichText text, IconModel icon = null, bool isMultiline = false) =>
      ToModel(text).GetBeRichText(icon, isMultiline);

    public static void SetText(this BeRichText control, string text) =>
      control.Text.Value = new RichTextModel(new List<RichStringModel> {new RichStringModel(text)});

    public static BeIcon GetBeIcon(this IconModel icon) => new BeIcon(icon);

    public static BeToggleButton GetToggleButton(this BeIcon icon, Lifetime lifetime, string tooltip) => BeControls.GetToggleButton(icon, lifetime, tooltip);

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

    /// <summary>The control with a label before it (or above it).</summary>
    public static BeGrid WithDescription(this BeControl control, string description, Lifetime lifetime, GridOrientation orientation) =>
      BeControls.GetGrid(orientation, (description.GetBeLabel(), BeSizingType.Fit), (control, BeSizingType.Fill));

    public static BeGrid WithDescription(this BeControl control, string description, Lifetime lifetime) =>
      control.WithDescription(description, lifetime, GridOrientation.Horizontal);

    /// <summary>A radio group whose options are the values as presented; selecting one sets the property.</summary>
    public static BeRadioGroup GetBeRadioGroup<T>(this IProperty<T> property, Lifetime lifetime, string description, IList<T> values, Func<T, string> present) =>
      new BeRadioGroup(description, values.Select(present).ToList(), () => values.IndexOf(property.Value), index => property.Value = values[index]);

    /// <summary>A text box bound both ways to the property.</summary>
    public static BeTextBox GetBeTextBox(this IProperty<string> property, Lifetime lifetime, bool isReadOnly, Validation.ValidationStyle validationStyle)
    {
      var textBox = new BeTextBox {IsReadOnly = isReadOnly};
      textBox.Text.Value = property.Value;
      textBox.Text.Advise(lifetime, text => property.Value = text);
      property.Change.Advise(lifetime, args => textBox.Text.Value = property.Value);
      return textBox;
    }

    public static T WithColor<T>(this T control, AbstractColor color) where T : BeControl
    {
      control.Color = color;
      return control;
    }

    public static BeGrid AddElement(this BeGrid grid, BeControl control, BeSizingType size = BeSizingType.Fit)
    {
      grid.Elements.Add((control, size));
      return grid;
    }

    public static BeGrid AddElements(this BeGrid grid, params (BeControl, BeSizingType)[] elements)
    {
      foreach (var (control, size) in elements)
        grid.AddElement(control, size);
      return grid;
    }

    public static BeGrid AddElements(this BeGrid grid, params BeControl[] elements)
    {
      foreach (var control in elements)
        grid.AddElement(control);
      return grid;
    }

    public static void AddColumnElementToNewRow(this BeSpanGrid grid, BeControl control) => grid.Rows.Add(new List<BeControl> {control});

    /// <summary>A new row of the elements; each spans the given count of columns.</summary>
    public static void AddColumnElementsToNewRow(this BeSpanGrid grid, BeSizingType size, bool fillRow, params (BeControl Control, int Span)[] elements) =>
      grid.Rows.Add(elements.Select(element => element.Control).ToList());

    public static BeToolbar InToolbar(this BeGrid grid) => new BeToolbar(grid);

    public static BeToolbar AddItem(this BeToolbar toolbar, BeControl item)
    {
      toolbar.ToolbarItems.Add(item);
      return toolbar;
    }

    public static BeToolbar AddItems(this BeToolbar toolbar, IEnumerable<BeControl> items)
    {
      foreach (var item in items)
        toolbar.ToolbarItems.Add(item);
      return toolbar;
    }

    public static BeSplitter GetSplitControl(this BeControl first, BeControl second, float proportion) => new BeSplitter(first, second, proportion);

    public static BeTextBox GetBeTextBox(this IViewableProperty<string> property, Lifetime lifetime)
    {
      var textBox = new BeTextBox();
      property.FlowIntoRd(lifetime, textBox.Text);
      textBox.Text.FlowIntoRd(lifetime, property);
      return textBox;
    }

    public static BeCheckbox GetBeCheckBox(this IProperty<bool> property, Lifetime lifetime, string text)
    {
      var checkBox = new BeCheckbox(text, property.Value);
      property.FlowIntoRd(lifetime, checkBox.Property);
      checkBox.Property.Change.Advise(lifetime, v => property.Value = v);
      return checkBox;
    }

    public static BeToggleButton GetBeIconToggleButton(this IProperty<bool> property, Lifetime lifetime, BeIcon icon) =>
      Bind(property, lifetime, new BeToggleButton(icon));

    /// <summary>Shows the first icon while the property is off, the second while it is on.</summary>
    public static BeToggleButton GetBeIconToggleButton(this IProperty<bool> property, Lifetime lifetime, IconModel offIcon, IconModel onIcon) =>
      Bind(property, lifetime, new BeToggleButton(new BeIcon(offIcon)) {Tooltip = {Value = onIcon?.Name}});

    private static BeToggleButton Bind(IProperty<bool> property, Lifetime lifetime, BeToggleButton button)
    {
      property.FlowIntoRd(lifetime, button.IsChecked);
      button.IsChecked.Change.Advise(lifetime, v => property.Value = v);
      return button;
    }

    /// <summary>Checking one of the buttons unchecks the others.</summary>
    public static void SetSingleSelection(this IEnumerable<BeRadioButton> buttons, Lifetime lifetime)
    {
      var all = buttons.ToList();
      foreach (var button in all)
        button.Property.Change.Advise(lifetime, isChecked =>
        {
          if (!isChecked) return;
          foreach (var other in all)
            if (other != button)
              other.Property.Value = false;
        });
    }

    /// <summary>The target takes the source's value now and each new one while the lifetime lives.</summary>
    public static void FlowIntoRd<T>(this IProperty<T> source, Lifetime lifetime, IViewableProperty<T> target) =>
      source.Advise(lifetime, v => target.Value = v);

    public static void FlowIntoRd<T>(this IReadonlyProperty<T> source, Lifetime lifetime, IViewableProperty<T> target) =>
      source.Advise(lifetime, v => target.Value = v);

    public static void FlowIntoRd<T>(this IReadonlyProperty<T> source, Lifetime lifetime, IProperty<T> target) =>
      source.Advise(lifetime, v => target.Value = v);

    /// <summary>A list of the items, each shown by the presenter as the front end shows it.</summary>
    public static BeList<T> GetBeList<T>(this IListEvents<T> items, Lifetime lifetime, PresentListLine<T> presenter, TreeConfiguration configuration,
      string id = null) => new BeList<T>(items, presenter, configuration, id);

    /// <summary>
    /// A tree of the source's content: for each value of the source, the content factory gives the root (under a
    /// lifetime that ends with the value) and the presenter shows each node as the front end shows it.
    /// </summary>
    public static BeTreeGrid GetBeTree<TSource>(this IProperty<TSource> source, Lifetime lifetime, Func<Lifetime, TSource, object> contentFactory,
      Func<Lifetime, TSource, object, ListNodeProperties, TreeNodePropertiesWithChildren<object>, List<BeControl>> presenter,
      BeTreeConfiguration configuration, string id)
    {
      var grid = new BeTreeGrid(id, configuration, (nodeLifetime, node) =>
      {
        var listProperties = new ListNodeProperties(nodeLifetime);
        var treeProperties = new TreeNodePropertiesWithChildren<object>(nodeLifetime);
        return new BeTreeNode(node, presenter(nodeLifetime, source.Value, node, listProperties, treeProperties), listProperties, treeProperties);
      });
      var contentLifetimes = new SequentialLifetimes(lifetime);
      source.Advise(lifetime, value => grid.Content.Value = contentFactory(contentLifetimes.Next(), value));
      return grid;
    }

    public static BeTreeConfiguration GetBeTreeConfiguration(this TreeConfiguration configuration, bool isLazy) =>
      new BeTreeConfiguration(configuration, isLazy);

    private static RichTextModel ToModel(JetBrains.UI.RichText.RichText text) =>
      new RichTextModel(text.Parts.Select(p => new RichStringModel(p.Text,
        fontStyle: (p.Style.FontStyle & System.Drawing.FontStyle.Bold) != 0 ? FontStyle.Bold :
        (p.Style.FontStyle & System.Drawing.FontStyle.Italic) != 0 ? FontStyle.Italic : FontStyle.Regular)).ToList());
  }

  public static class BeControlSizes
  {
    public static BeControlSize GetSize(BeControlSizeType width, BeControlSizeType height) => new BeControlSize(width, height);
  }
}
