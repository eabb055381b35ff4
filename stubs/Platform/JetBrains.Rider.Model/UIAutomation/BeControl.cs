// Stand-in for the IDE front end's UI model (JetBrains.Rider.Model.UIAutomation: BeControl and the Be* controls,
// sizes, margins and orientations): the controls a back-end part builds and the front end shows. Plain: each
// control keeps what it is given (texts, properties, child controls, actions), so a caller can read what was built.
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Rider.Model.UIAutomation
{
  public abstract class BeControl
  {
    public BeMargin Margin { get; set; }
    public BeControlSize FixedSize { get; set; }
  }

  public class BeLabel : BeControl
  {
    public BeLabel(string text, bool isHeader = false)
    {
      Text = text;
      IsHeader = isHeader;
    }

    public string Text { get; }
    public bool IsHeader { get; }

    public override string ToString() => Text;
  }

  public class BeRichText : BeControl
  {
    public BeRichText(string text)
    {
      Text = text;
    }

    public string Text { get; }

    public override string ToString() => Text;
  }

  public class BeIcon : BeControl
  {
    public BeIcon(IconModel icon)
    {
      Icon = icon;
    }

    public IconModel Icon { get; }
  }

  public class BeButton : BeControl
  {
    private readonly Lifetime myLifetime;
    private readonly Action myAction;

    public BeButton(BeControl content, Lifetime lifetime, Action action, string tooltip)
    {
      Content = content;
      myLifetime = lifetime;
      myAction = action;
      Tooltip = tooltip;
    }

    public BeControl Content { get; }
    public string Tooltip { get; }

    /// <summary>What the front end does when the button is pressed: the action runs while its lifetime lives.</summary>
    public void Click()
    {
      if (myLifetime.IsAlive) myAction();
    }
  }

  /// <summary>A button that is pressed or not: its state is the property it was made with.</summary>
  public class BeToggleButton : BeControl
  {
    public BeToggleButton(IProperty<bool> isChecked, BeControl content)
    {
      IsChecked = isChecked;
      Content = content;
    }

    public IProperty<bool> IsChecked { get; }
    public BeControl Content { get; }
  }

  /// <summary>A number field with arrows: its value is the property it was made with; the bounds are for the front end.</summary>
  public class BeSpinner : BeControl
  {
    public BeSpinner(IProperty<int> value, int minimum, int maximum)
    {
      Value = value;
      Minimum = minimum;
      Maximum = maximum;
    }

    public IProperty<int> Value { get; }
    public int Minimum { get; }
    public int Maximum { get; }
  }

  public class BeSearchBox : BeControl
  {
    public IProperty<string> Text { get; } = new Property<string>(Lifetime.Eternal, "BeSearchBox.Text", "");

    /// <summary>Fired to move the keyboard focus into the box.</summary>
    public ISimpleSignal Focus { get; } = new SimpleSignal("BeSearchBox.Focus");
  }

  public class BeSeparator : BeControl
  {
    public BeSeparator(GridOrientation orientation)
    {
      Orientation = orientation;
    }

    public GridOrientation Orientation { get; }
  }

  public class BeSpacer : BeControl
  {
  }

  /// <summary>Controls in a row or a column; a toolbar when it is shown as one.</summary>
  public class BeGrid : BeControl
  {
    public BeGrid(GridOrientation orientation)
    {
      Orientation = orientation;
    }

    public GridOrientation Orientation { get; }
    public bool IsToolbar { get; set; }
    public List<BeControl> Items { get; } = new List<BeControl>();
    public List<BeSizingType> Sizes { get; } = new List<BeSizingType>();

    public BeGrid AddItem(BeControl item, BeSizingType size = BeSizingType.Fit)
    {
      Items.Add(item);
      Sizes.Add(size);
      return this;
    }
  }

  /// <summary>A grid of rows whose cells span the given numbers of columns (sized as the column text says).</summary>
  public class BeSpanGrid : BeGrid
  {
    public BeSpanGrid(string columns) : base(GridOrientation.Vertical)
    {
      Columns = columns;
    }

    public string Columns { get; }
    public List<List<(BeControl Control, int Span)>> Rows { get; } = new List<List<(BeControl, int)>>();

    public void AddColumnElementToNewRow(BeControl element) => AddColumnElementsToNewRow(BeSizingType.Fit, false, (element, 1));

    public void AddColumnElementsToNewRow(BeSizingType size, bool fillRow, params (BeControl Control, int Span)[] elements)
    {
      Rows.Add(new List<(BeControl, int)>(elements));
      foreach (var element in elements)
        AddItem(element.Control, size);
    }
  }

  /// <summary>A table of rows under column headers.</summary>
  public abstract class BeTreeGrid : BeControl
  {
    /// <summary>The nodes in the order shown.</summary>
    public abstract IReadOnlyList<object> Nodes { get; }

    /// <summary>The cells of each node, in the order shown.</summary>
    public abstract IReadOnlyList<IReadOnlyList<BeControl>> Rows { get; }

    public abstract void SelectRows(params int[] indices);

    /// <summary>The data of the selected rows, for the actions of the grid.</summary>
    public abstract JetBrains.Application.DataContext.IDataContext CreateDataContext();
  }

  public enum GridOrientation
  {
    Horizontal,
    Vertical
  }

  public enum BeSizingType
  {
    Fit,
    Fill
  }

  public enum BeAlignment
  {
    BeLeft,
    BeCenter,
    BeRight
  }

  public enum BeTreeSelection
  {
    Single,
    Multiple
  }

  public struct BeUnitSize
  {
    public BeUnitSize(BeSizingType sizingType, int value)
    {
      SizingType = sizingType;
      Value = value;
    }

    public BeSizingType SizingType { get; }
    public int Value { get; }
  }

  public enum BeMarginType
  {
    MarginIn,
    Top,
    Bottom,
    Left,
    Right
  }

  public struct BeMarginItem
  {
    public BeMarginItem(BeMarginType type, int value)
    {
      Type = type;
      Value = value;
    }

    public BeMarginType Type { get; }
    public int Value { get; }
  }

  public class BeMargin
  {
    public BeMargin(params BeMarginItem[] items)
    {
      Items = items;
    }

    public BeMarginItem[] Items { get; }
  }

  public enum BeControlSizeType
  {
    Small,
    Medium,
    Medium2,
    Large
  }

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
}
