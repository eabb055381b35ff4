// Stand-in for DevExpress LookAndFeel (DevExpress.LookAndFeel): the suite-wide look that controls paint with.
namespace DevExpress.LookAndFeel
{
  public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

  public class UserLookAndFeel
  {
    public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

    public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Style3D;
    public bool UseWindowsXPTheme { get; set; }

    public void SetFlatStyle() => SetStyle(LookAndFeelStyle.Flat, false);
    public void SetStyle3D() => SetStyle(LookAndFeelStyle.Style3D, false);

    /// <summary>
    /// Raises no StyleChanged event, unlike DevExpress's UserLookAndFeel, which fires it.
    /// </summary>
    public void SetStyle(LookAndFeelStyle style, bool useWindowsXPTheme)
    {
      Style = style;
      UseWindowsXPTheme = useWindowsXPTheme;
    }
  }
}
