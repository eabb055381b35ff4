// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.OptionInfo): a row of the lookup
// window under its items (an option of the completion session), laid out and painted by the window.
using System.Drawing;
using System.Windows.Forms;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public abstract class OptionInfo
  {
    public const int MARGIN = 4;

    public string Text { get; set; }
    public Color TextColor { get; set; }
    public Font Font { get; set; } = SystemFonts.DefaultFont;

    /// <summary>Where the text is drawn.</summary>
    public Rectangle TextRect { get; set; }

    /// <summary>The whole row.</summary>
    public Rectangle Rect { get; set; }

    public abstract void Paint(PaintEventArgs e);

    /// <summary>Lays the row out below the rows above it, whose height is given.</summary>
    public abstract void Load(Graphics graphics, int start, int wholeRectangleHeight, LookupWindowRenderOptions renderOptions);
  }
}
