// Stand-in for the IDE platform's text rendering parameters (JetBrains.UI.RenderParams): the font, colours, effect
// and trimming that rich text is measured and drawn with.
using System.Drawing;
using JetBrains.UI.RichText;

namespace JetBrains.UI
{
  public enum ExpectedBackgroundColorHintMode { UseValue, Replace }

  public class RenderParams
  {
    public static RenderParams Empty => new RenderParams();

    public Font Font { get; set; }
    public FontStyle FontStyle { get; set; }
    public StringTrimming Trimming { get; set; } = StringTrimming.None;
    public int Padding { get; set; } = 2;
    public Color NeutralForegroundColor { get; set; } = Color.Empty;
    public Color NeutralBackgroundColor { get; set; } = Color.Empty;
    public Color OverrideForegroundColor { get; set; } = Color.Empty;
    public TextStyle.EffectStyle Effect { get; set; }
    public Color EffectColor { get; set; } = Color.Empty;
    public Color ExpectedBackgroundColorHint { get; set; } = Color.Empty;
    public ExpectedBackgroundColorHintMode ExpectedBackgroundColorHintMode { get; set; }

    public void ResetColors()
    {
      NeutralForegroundColor = NeutralBackgroundColor = OverrideForegroundColor = EffectColor = Color.Empty;
    }

    public RenderParams Clone() => (RenderParams) MemberwiseClone();

    /// <summary>The font to draw with: the set one, or the default control font, in the set style.</summary>
    public Font GetFont()
    {
      var font = Font ?? System.Windows.Forms.Control.DefaultFont;
      return FontStyle == font.Style ? font : new Font(font, FontStyle);
    }

    /// <summary>The text colour: the override, else the neutral colour, else the window text colour.</summary>
    public Color GetForegroundColor() =>
      !OverrideForegroundColor.IsEmpty ? OverrideForegroundColor : !NeutralForegroundColor.IsEmpty ? NeutralForegroundColor : SystemColors.WindowText;
  }
}
