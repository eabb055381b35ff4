// Stand-in for the IDE platform's text attributes (JetBrains.TextControl.DocumentMarkup: TextAttributes,
// FontAttributes, Effect, HighlighterAttributes): how text is drawn in an editor: its font, colours and effect. Plain:
// it keeps them; highlighter attributes laid over text attributes win where they set a colour.
using System.Drawing;

namespace JetBrains.TextControl.DocumentMarkup
{
  public class TextAttributes
  {
    public TextAttributes() : this(new FontAttributes(SystemFonts.DefaultFont), SystemColors.WindowText, SystemColors.Window, Effect.EMPTY)
    {
    }

    public TextAttributes(FontAttributes fontAttributes, Color color, Color backgroundColor, Effect effect)
    {
      FontAttributes = fontAttributes;
      Color = color;
      BackgroundColor = backgroundColor;
      Effect = effect;
    }

    public FontAttributes FontAttributes { get; }
    public Color Color { get; }
    public Color BackgroundColor { get; }
    public Effect Effect { get; }
  }

  public class FontAttributes
  {
    public FontAttributes(Font font)
    {
      FontFamily = font.FontFamily;
    }

    public FontFamily FontFamily { get; }
  }

  public class Effect
  {
    public static readonly Effect EMPTY = new Effect();
  }

  public struct HighlighterAttributes
  {
    public HighlighterAttributes(Color? color, Color? backgroundColor)
    {
      Color = color;
      BackgroundColor = backgroundColor;
    }

    public Color? Color { get; }
    public Color? BackgroundColor { get; }

    public TextAttributes Join(TextAttributes attributes) =>
      new TextAttributes(attributes.FontAttributes, Color ?? attributes.Color, BackgroundColor ?? attributes.BackgroundColor, attributes.Effect);
  }
}
