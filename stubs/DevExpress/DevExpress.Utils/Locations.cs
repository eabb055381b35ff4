// Stand-in for DevExpress Utils (DevExpress.Utils.Locations): a side of a rectangle, where a caption or a glyph goes.
namespace DevExpress.Utils
{
  public enum Locations
  {
    Default,
    Left,
    Top,
    Right,
    Bottom
  }
}
