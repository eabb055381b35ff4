// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.UIAutomation containers: grids, toolbars,
// borders, splitters, and the profiler's snapshot and processing views). Plain: each keeps the controls given to it.
using System.Collections.Generic;
using JetBrains.Collections.Viewable;

namespace JetBrains.Rider.Model.UIAutomation
{
  public class BeGrid : BeControl
  {
    public BeGrid(GridOrientation orientation)
    {
      Orientation = orientation;
    }

    public GridOrientation Orientation { get; }
    public BeMarginType? Spacing { get; set; }
    public List<(BeControl Control, BeSizingType Size)> Elements { get; } = new List<(BeControl, BeSizingType)>();

    public override string ToString() => "Grid(" + Orientation + ")";
  }

  /// <summary>A grid of columns given as "auto,*"; each row holds one element a column.</summary>
  public class BeSpanGrid : BeControl
  {
    public BeSpanGrid(string columns, BeMarginType? spacing = null)
    {
      Columns = columns;
      Spacing = spacing;
    }

    public string Columns { get; }
    public BeMarginType? Spacing { get; }
    public List<List<BeControl>> Rows { get; } = new List<List<BeControl>>();

    public override string ToString() => "SpanGrid(" + Columns + ")";
  }

  public class BeToolbar : BeControl
  {
    public BeToolbar(BeGrid content)
    {
      Content = content;
    }

    public BeGrid Content { get; }
    public IList<BeControl> ToolbarItems { get; } = new List<BeControl>();
  }

  public class BeBorder : BeControl
  {
    public BeBorder(BeShowBorders borders)
    {
      Borders = borders;
    }

    public BeShowBorders Borders { get; }
    public IViewableProperty<BeControl> Content { get; } = new ViewableProperty<BeControl>();

    public override string ToString() => "Border(" + Borders + ")";
  }

  /// <summary>Two controls side by side; the first takes the given share of the width.</summary>
  public class BeSplitter : BeControl
  {
    public BeSplitter(BeControl first, BeControl second, float proportion)
    {
      First = first;
      Second = second;
      Proportion = proportion;
    }

    public BeControl First { get; }
    public BeControl Second { get; }
    public float Proportion { get; }
  }

  /// <summary>The profiler's view of a snapshot while it is processed: its actions and its messages.</summary>
  public class BeProcessing : BeControl
  {
    public BeProcessing(BeControl actions, BeControl messages)
    {
      Actions = actions;
      Messages = messages;
    }

    public BeControl Actions { get; }
    public BeControl Messages { get; }
  }
}
