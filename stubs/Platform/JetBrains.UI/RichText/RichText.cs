// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichText, RichString, TextStyle): text made of
// styled parts, measured and drawn with GDI+ in the font and colours of the render parameters.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace JetBrains.UI.RichText
{
  public class TextStyle
  {
    public enum EffectStyle { Default, None, StraightUnderline, WeavyUnderline, DottedUnderline, StrikeOut, Box }

    public TextStyle(FontStyle fontStyle = FontStyle.Regular, Color foreColor = default(Color))
    {
      FontStyle = fontStyle;
      ForegroundColor = foreColor;
    }

    public FontStyle FontStyle { get; }
    public Color ForegroundColor { get; }
  }

  /// <summary>A run of text in one style.</summary>
  public class RichString
  {
    public RichString(string text, TextStyle style = null)
    {
      Text = text ?? "";
      Style = style ?? new TextStyle();
    }

    public string Text { get; }
    public TextStyle Style { get; }
    public override string ToString() => Text;
  }

  public class RichText
  {
    private readonly List<RichString> myParts = new List<RichString>();

    public RichText() { }
    public RichText(string text, TextStyle style = null) { Append(text, style); }

    public static implicit operator RichText(string text) => new RichText(text);

    public static explicit operator string(RichText text) => text?.Text;

    public IList<RichString> GetFormattedParts() => myParts;
    public string Text => string.Concat(myParts.Select(x => x.Text));
    public bool IsEmpty => Text.Length == 0;

    public RichText Append(string text, TextStyle style = null)
    {
      myParts.Add(new RichString(text, style));
      return this;
    }

    /// <summary>Appends the parts of the other text.</summary>
    public RichText Append(RichText text)
    {
      if (text != null) myParts.AddRange(text.myParts);
      return this;
    }

    public Size GetSize(Graphics graphics, RenderParams renderParams)
    {
      if (IsEmpty) return new Size(0, renderParams.GetFont().Height);
      return TextRenderer.MeasureText(graphics, Text, renderParams.GetFont(), Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
    }

    public void Draw(Graphics graphics, Rectangle bounds, RenderParams renderParams)
    {
      var flags = TextFormatFlags.NoPadding | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
      if (renderParams.Trimming != StringTrimming.None) flags |= TextFormatFlags.EndEllipsis;
      TextRenderer.DrawText(graphics, Text, renderParams.GetFont(), bounds, renderParams.GetForegroundColor(), flags);
    }

    public override string ToString() => Text;
  }
}
