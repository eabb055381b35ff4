// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichText): text in parts, each with its style.
// Plain: it keeps the text and the colour last set.
using System.Drawing;

namespace JetBrains.UI.RichText
{
  public class RichText
  {
    public RichText(string text)
    {
      Text = text;
    }

    public string Text { get; private set; }
    public Color ForeColor { get; private set; }

    public RichText Append(string text)
    {
      Text += text;
      return this;
    }

    public RichText SetForeColor(Color color)
    {
      ForeColor = color;
      return this;
    }

    private readonly System.Collections.Generic.List<System.Tuple<TextStyle, int, int>> myStyles = new System.Collections.Generic.List<System.Tuple<TextStyle, int, int>>();

    /// <summary>The styles set on parts of the text: style, start, length.</summary>
    public System.Collections.Generic.IList<System.Tuple<TextStyle, int, int>> Styles => myStyles;

    /// <summary>Sets the style of the part of the text from the start, of the length.</summary>
    public RichText SetStyle(TextStyle style, int start, int length)
    {
      myStyles.Add(System.Tuple.Create(style, start, length));
      return this;
    }

    public RichText TrimStart() => new RichText(Text.TrimStart());

    public override string ToString() => Text;

    public static implicit operator RichText(string text) => text == null ? null : new RichText(text);

    public static explicit operator string(RichText text) => text?.Text;
  }

  /// <summary>How a part of rich text looks.</summary>
  public class TextStyle
  {
    public Color ForegroundColor { get; set; }
    public Color BackgroundColor { get; set; }
    public FontStyle FontStyle { get; set; }
  }
}
