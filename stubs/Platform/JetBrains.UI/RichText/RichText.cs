// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichText, TextStyle): text made of parts, each with
// its font style and colour. Working.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace JetBrains.UI.RichText
{
  public struct TextStyle
  {
    public TextStyle(FontStyle fontStyle)
    {
      FontStyle = fontStyle;
      ForegroundColor = Color.Empty;
    }

    public TextStyle(FontStyle fontStyle, Color foregroundColor)
    {
      FontStyle = fontStyle;
      ForegroundColor = foregroundColor;
    }

    public FontStyle FontStyle { get; set; }

    /// <summary><see cref="Color.Empty"/> for the default colour.</summary>
    public Color ForegroundColor { get; set; }

    public static TextStyle Default => new TextStyle(FontStyle.Regular);

    public static TextStyle Create() => Default;

    public static TextStyle FromForeColor(Color color) => new TextStyle(FontStyle.Regular, color);

    /// <summary>This style, bold or not.</summary>
    public TextStyle Bold(bool bold) => new TextStyle(bold ? FontStyle | FontStyle.Bold : FontStyle & ~FontStyle.Bold, ForegroundColor);
  }

  public class RichText
  {
    private readonly List<(string Text, TextStyle Style)> myParts = new List<(string, TextStyle)>();

    public RichText()
    {
    }

    public RichText(string text) : this(text, TextStyle.Default)
    {
    }

    public RichText(string text, TextStyle style)
    {
      Append(text, style);
    }

    public IReadOnlyList<(string Text, TextStyle Style)> Parts => myParts;

    public string Text => string.Concat(myParts.Select(p => p.Text));

    public bool IsEmpty => Text.Length == 0;

    public RichText Append(string text) => Append(text, TextStyle.Default);

    public RichText Append(string text, TextStyle style)
    {
      if (!string.IsNullOrEmpty(text))
        myParts.Add((text, style));
      return this;
    }

    public static implicit operator RichText(string text) => new RichText(text);

    public override string ToString() => Text;
  }
}
