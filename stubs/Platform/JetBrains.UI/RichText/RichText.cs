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

    public override string ToString() => Text;
  }
}
