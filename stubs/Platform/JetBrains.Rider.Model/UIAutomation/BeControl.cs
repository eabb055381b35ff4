// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.UIAutomation controls): the controls that
// the back end builds and the front end shows. Plain: each control keeps what it is given in its properties, so a
// caller can read back what was built; nothing is drawn.
using System;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Core;

namespace JetBrains.Rider.Model.UIAutomation
{
  public abstract class BeControl
  {
    public IViewableProperty<string> ControlId { get; } = new ViewableProperty<string>();
    public IViewableProperty<bool> Enabled { get; } = new ViewableProperty<bool>(true);
    public IViewableProperty<ControlVisibility> Visible { get; } = new ViewableProperty<ControlVisibility>(ControlVisibility.Visible);
    public IViewableProperty<string> Tooltip { get; } = new ViewableProperty<string>();

    /// <summary>Set by the creation helpers' WithMargin; null without.</summary>
    public BeMargin Margin { get; set; }

    /// <summary>Set by the creation helpers' WithColor; null without.</summary>
    public AbstractColor Color { get; set; }

    /// <summary>Set by the creation helpers' WithFixedSize; null without.</summary>
    public BeControlSize FixedSize { get; set; }

    /// <summary>The control's kind and what it shows, for a reader of what was built.</summary>
    public override string ToString() => GetType().Name;
  }

  public class BeLabel : BeControl
  {
    public BeLabel(string text, IconModel icon = null, bool isMultiline = false)
    {
      Text.Value = text;
      Icon.Value = icon;
      IsMultiline = isMultiline;
    }

    public IViewableProperty<string> Text { get; } = new ViewableProperty<string>();
    public IViewableProperty<IconModel> Icon { get; } = new ViewableProperty<IconModel>();
    public bool IsMultiline { get; }

    public override string ToString() => "Label \"" + Text.Value + "\"";
  }

  public class BeRichText : BeControl
  {
    public BeRichText(RichTextModel text, bool isMultiline = false)
    {
      Text.Value = text;
      IsMultiline = isMultiline;
    }

    public IViewableProperty<RichTextModel> Text { get; } = new ViewableProperty<RichTextModel>();
    public IViewableProperty<IconModel> Icon { get; } = new ViewableProperty<IconModel>();
    public bool IsMultiline { get; }

    public override string ToString() => "RichText \"" + Text.Value + "\"";
  }

  public class BeIcon : BeControl
  {
    public BeIcon(IconModel icon)
    {
      Icon = icon;
    }

    public IconModel Icon { get; }

    public override string ToString() => "Icon " + Icon?.Name;
  }

  public class BeSpacer : BeControl
  {
  }

  public class BeHeader : BeControl
  {
    public BeHeader(string text = null)
    {
      Text = text;
    }

    public string Text { get; }

    public override string ToString() => "Header \"" + Text + "\"";
  }

  public class BeSeparator : BeControl
  {
    public BeSeparator(GridOrientation orientation)
    {
      Orientation = orientation;
    }

    public GridOrientation Orientation { get; }

    public override string ToString() => "Separator";
  }

  public class BeButton : BeControl
  {
    public BeButton(BeControl content)
    {
      Content = content;
    }

    public BeControl Content { get; }
    public IViewableProperty<bool> IsMouseOver { get; } = new ViewableProperty<bool>(false);

    /// <summary>Fired by the front end when the button is pressed.</summary>
    public ISignal<Unit> Click { get; } = new Signal<Unit>();

    public override string ToString() => "Button " + Content;
  }

  public class BeToggleButton : BeControl
  {
    public BeToggleButton(BeControl content)
    {
      Content = content;
    }

    public BeControl Content { get; }
    public IViewableProperty<bool> IsChecked { get; } = new ViewableProperty<bool>(false);
    public IViewableProperty<bool> UseLabelRenderer { get; } = new ViewableProperty<bool>(false);

    public override string ToString() => "ToggleButton " + Content + (IsChecked.Value ? " [on]" : " [off]");
  }

  public class BeCheckbox : BeControl
  {
    public BeCheckbox(string text, bool value)
    {
      Text = text;
      Property.Value = value;
    }

    public string Text { get; }
    public IViewableProperty<bool> Property { get; } = new ViewableProperty<bool>();

    public override string ToString() => "CheckBox \"" + Text + "\" " + (Property.Value ? "[x]" : "[ ]") + (Enabled.Value ? "" : " (disabled)");
  }

  public class BeRadioButton : BeControl
  {
    public BeRadioButton(string text, bool value)
    {
      Text = text;
      Property.Value = value;
    }

    public string Text { get; }
    public IViewableProperty<bool> Property { get; } = new ViewableProperty<bool>();

    public override string ToString() => "RadioButton \"" + Text + "\" " + (Property.Value ? "(o)" : "( )");
  }

  /// <summary>A text box with the validation rules the back end gives it; the error is that of the first rule that
  /// rejects the text.</summary>
  public class BeTextBox : BeControl
  {
    public IViewableProperty<string> Text { get; } = new ViewableProperty<string>();
    public bool IsReadOnly { get; set; }
    public List<(Func<string, string> Rule, IconModel Icon)> ValidationRules { get; } = new List<(Func<string, string>, IconModel)>();

    /// <summary>What the front end does when the user types.</summary>
    public void Type(string text) => Text.Value = text;

    /// <summary>The error of the text now; null when every rule accepts it.</summary>
    public string ValidationError
    {
      get
      {
        foreach (var rule in ValidationRules)
        {
          var error = rule.Rule(Text.Value);
          if (error != null) return error;
        }
        return null;
      }
    }

    public override string ToString() => "TextBox \"" + Text.Value + "\"";
  }

  public class BeSearchBox : BeControl
  {
    public BeSearchBox(Place place = Place.LEFT)
    {
      Place = place;
    }

    public Place Place { get; }

    /// <summary>Empty until the user types.</summary>
    public IViewableProperty<string> Text { get; } = new ViewableProperty<string>("");

    /// <summary>Fired by the back end to move the keyboard focus into the box.</summary>
    public ISignal<Unit> Focus { get; } = new Signal<Unit>();

    public override string ToString() => "SearchBox \"" + Text.Value + "\"";
  }

  /// <summary>A number field with arrows; the bounds are for the front end.</summary>
  public class BeSpinner : BeControl
  {
    public BeSpinner(int minimum, int maximum)
    {
      Minimum = minimum;
      Maximum = maximum;
    }

    public IViewableProperty<int> Value { get; } = new ViewableProperty<int>();
    public int Minimum { get; }
    public int Maximum { get; }

    public override string ToString() => "Spinner " + Value.Value;
  }

  /// <summary>A choice of one of its items; <see cref="Presentations"/> holds each item's control.</summary>
  public class BeComboBox : BeControl
  {
    public BeComboBox(IReadOnlyList<object> items, IReadOnlyList<BeControl> presentations, object selected)
    {
      Items = items;
      Presentations = presentations;
      Selected.Value = selected;
    }

    public IReadOnlyList<object> Items { get; }
    public IReadOnlyList<BeControl> Presentations { get; }
    public IViewableProperty<object> Selected { get; } = new ViewableProperty<object>();

    public override string ToString() => "ComboBox [" + string.Join(", ", Presentations) + "] = " + Selected.Value;
  }

  public class BeProgressBar : BeControl
  {
    /// <summary>From 0 to 1.</summary>
    public IViewableProperty<double> Value { get; } = new ViewableProperty<double>(0);
  }

  /// <summary>A spinner shown while something is in progress.</summary>
  public class BeIndefiniteProgress : BeControl
  {
    public IViewableProperty<bool> InProgress { get; } = new ViewableProperty<bool>(false);
  }

  /// <summary>The fixed width and height of a control, set by WithFixedSize.</summary>
  public class BeControlSize
  {
    public BeControlSize(BeControlSizeType width, BeControlSizeType height)
    {
      Width = width;
      Height = height;
    }

    public BeControlSizeType Width { get; }
    public BeControlSizeType Height { get; }
  }

  /// <summary>The front end's context menu of a control, by the id of the action group the back end sent.</summary>
  public class BeBackendContextMenu
  {
    public BeBackendContextMenu(string actionGroupId)
    {
      ActionGroupId = actionGroupId;
    }

    public string ActionGroupId { get; }
  }
}

namespace JetBrains.Rider.Model.UIAutomation
{
  /// <summary>A button of the front end that runs an action of an action group the back end sent.</summary>
  public class BeActionButton : BeControl
  {
    public BeActionButton(string actionGroupId, string actionId)
    {
      ActionGroupId = actionGroupId;
      ActionId = actionId;
    }

    public string ActionGroupId { get; }
    public string ActionId { get; }

    public override string ToString() => "ActionButton " + ActionId;
  }
}
