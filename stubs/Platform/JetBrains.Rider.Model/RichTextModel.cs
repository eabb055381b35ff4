// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model rich text: RichTextModel, RichStringModel,
// FontStyle, EffectStyle): text made of parts, each with its colours and style, as the front end draws it. Plain:
// a data object keeps what it is given.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Rider.Model
{
  /// <summary>The files name the same styles in two spellings; each pair is one value.</summary>
  public enum FontStyle
  {
    Regular,
    Bold,
    Italic,
    None = Regular,
    REGULAR = Regular,
    BOLD = Bold,
  }

  /// <summary>The files name the same effects in two spellings; each pair is one value.</summary>
  public enum EffectStyle
  {
    None,
    Underline,
    Strikethrough,
    Default = None,
    NONE = None,
  }

  public class RichStringModel
  {
    public RichStringModel(string text, AbstractColor foreground = null, AbstractColor background = null, AbstractColor effectColor = null,
      EffectStyle effectStyle = EffectStyle.Default, FontStyle fontStyle = FontStyle.Regular)
    {
      Text = text;
      Foreground = foreground;
      Background = background;
      EffectColor = effectColor;
      EffectStyle = effectStyle;
      FontStyle = fontStyle;
    }

    public string Text { get; }
    public AbstractColor Foreground { get; }
    public AbstractColor Background { get; }
    public AbstractColor EffectColor { get; }
    public EffectStyle EffectStyle { get; }
    public FontStyle FontStyle { get; }

    public override string ToString() => Text;
  }

  public class RichTextModel
  {
    public RichTextModel(List<RichStringModel> parts)
    {
      Parts = parts;
    }

    public List<RichStringModel> Parts { get; }

    /// <summary>The parts' text, one after the other.</summary>
    public override string ToString() => string.Concat(Parts.Select(p => p.Text));
  }
}
