// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.UIAutomation layout enums). The files name
// some values in two spellings; each pair is one value. Plain.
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

  public enum Place
  {
    LEFT,
    RIGHT,
  }
}
