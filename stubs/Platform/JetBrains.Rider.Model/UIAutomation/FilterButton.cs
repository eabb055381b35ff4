// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.UIAutomation filter buttons of the profiler's
// filters panel). Plain: a button keeps its text, icon and applied value; the front end fires OnClick.
using JetBrains.Collections.Viewable;

namespace JetBrains.Rider.Model.UIAutomation
{
  /// <summary>Where a click happened, for a popup to open beside it.</summary>
  public class BeClickArgs
  {
    public BeClickArgs(string componentAnchorId)
    {
      ComponentAnchorId = componentAnchorId;
    }

    public string ComponentAnchorId { get; }
  }

  public class FilterButton : BeControl
  {
    public FilterButton(bool hasPopup)
    {
      HasPopup = hasPopup;
    }

    public bool HasPopup { get; }
    public IViewableProperty<IconModel> Icon { get; } = new ViewableProperty<IconModel>();
    public IViewableProperty<string> Text { get; } = new ViewableProperty<string>();
    public ISignal<BeClickArgs> OnClick { get; } = new Signal<BeClickArgs>();

    public override string ToString() => "FilterButton \"" + Text.Value + "\"" + (Enabled.Value ? "" : " (disabled)");
  }

  /// <summary>The value a filter shows: its text, whether a filter is applied, and whether it can be cleared.</summary>
  public class AppliedValue
  {
    public AppliedValue(string text, bool isApplied, bool isClearable)
    {
      Text = text;
      IsApplied = isApplied;
      IsClearable = isClearable;
    }

    public string Text { get; }
    public bool IsApplied { get; }
    public bool IsClearable { get; }

    public override string ToString() => Text + (IsApplied ? " (applied)" : "");
  }

  public class EnumFilterButton : FilterButton
  {
    public EnumFilterButton(string header, bool hasPopup) : base(hasPopup)
    {
      Header = header;
    }

    public string Header { get; }
    public IViewableProperty<AppliedValue> AppliedValue { get; } = new ViewableProperty<AppliedValue>();

    public override string ToString() => "FilterButton \"" + Header + ": " + AppliedValue.Value + "\"";
  }
}
