// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.UIAutomation layout enums, column sizes, sort
// order). The files name some values in two spellings; each pair is one value. Plain.
namespace JetBrains.Rider.Model.UIAutomation
{
  public enum GridOrientation
  {
    Horizontal,
    Vertical,
    HORIZONTAL = Horizontal,
    VERTICAL = Vertical,
    Row = Horizontal,
  }

  public enum BeSizingType
  {
    Fit,
    Fill,
    FACTION_FIXED,
    FILL_SIZE_PROPORTIONALLY = Fill,
  }

  public enum BeMarginType
  {
    PX,
    Tab4,
    Tab12,
    Indent,
    Bottom,
    MarginIn,
    Top,
    Left,
    Right,
  }

  public enum BeShowBorders
  {
    Default,
    Bottom,
  }

  public enum ControlVisibility
  {
    Visible,
    Collapsed,
  }

  public enum BeTreeSelection
  {
    Single,
    Multiple,
  }

  public enum ChildOffsetSize
  {
    Default,
  }

  public enum BeAlignment
  {
    BeLeft,
    BeCenter,
    BeRight,
  }

  public enum BeControlSizeType
  {
    Small,
    Medium,
    Medium2,
    Large,
  }

  /// <summary>The width of a column: a share of the room left (Fill) or a fixed count.</summary>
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

  public enum OrderBy
  {
    Ascending,
    Descending,
  }

  public enum Place
  {
    LEFT,
    RIGHT,
  }
}
