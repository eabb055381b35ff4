// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichText, RichString, TextStyle): text made of
// styled parts, each with its font style and colour, measured and drawn with GDI+ in the font and colours of the
// render parameters.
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

    public FontStyle FontStyle { get; set; }

    /// <summary><see cref="Color.Empty"/> for the default colour.</summary>
    public Color ForegroundColor { get; set; }

    public static TextStyle Default => new TextStyle();

    public static TextStyle Create() => Default;

    public static TextStyle FromForeColor(Color color) => new TextStyle(FontStyle.Regular, color);

    /// <summary>This style, bold or not.</summary>
    public TextStyle Bold(bool bold) => new TextStyle(bold ? FontStyle | FontStyle.Bold : FontStyle & ~FontStyle.Bold, ForegroundColor);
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

    public IList<RichString> GetFormattedParts() => myParts;
    public IReadOnlyList<RichString> Parts => myParts;
    public string Text => string.Concat(myParts.Select(x => x.Text));
    public bool IsEmpty => Text.Length == 0;

    public RichText Append(string text, TextStyle style = null)
    {
      myParts.Add(new RichString(text, style));
      return this;
    }

    /// <summary>Gives the part of the text from the start, of the length, the style.</summary>
    public RichText SetStyle(TextStyle style, int start, int length)
    {
      var parts = myParts.ToList();
      myParts.Clear();
      var offset = 0;
      foreach (var part in parts)
      {
        var from = System.Math.Max(start - offset, 0);
        var to = System.Math.Min(start + length - offset, part.Text.Length);
        if (from >= to)
          myParts.Add(part);
        else
        {
          if (from > 0) myParts.Add(new RichString(part.Text.Substring(0, from), part.Style));
          myParts.Add(new RichString(part.Text.Substring(from, to - from), style));
          if (to < part.Text.Length) myParts.Add(new RichString(part.Text.Substring(to), part.Style));
        }
        offset += part.Text.Length;
      }
      return this;
    }

    /// <summary>Gives every part the colour, keeping its font style.</summary>
    public RichText SetForeColor(Color color)
    {
      for (var i = 0; i < myParts.Count; i++)
        myParts[i] = new RichString(myParts[i].Text, new TextStyle(myParts[i].Style.FontStyle, color));
      return this;
    }

    /// <summary>A copy without the white space the text starts with.</summary>
    public RichText TrimStart()
    {
      var result = new RichText();
      foreach (var part in myParts)
        result.Append(result.IsEmpty ? part.Text.TrimStart() : part.Text, part.Style);
      return result;
    }

    public static explicit operator string(RichText text) => text?.Text;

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
