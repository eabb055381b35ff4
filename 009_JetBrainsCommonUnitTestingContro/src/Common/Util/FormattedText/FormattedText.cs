using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Common.Util.FormattedText
{
  /// <summary>The font of a part of formatted text; a part has exactly one.</summary>
  public enum TextFormattingFlags
  {
    Regular,
    Bold,
    Italic,
  }

  /// <summary>How a part of formatted text is shown: its font, and whether it is highlighted, a keyword or system code.</summary>
  public sealed class TextFormatting
  {
    public static readonly TextFormatting Regular = new TextFormatting(TextFormattingFlags.Regular);

    public TextFormatting(TextFormattingFlags flags, bool highlighted = false, bool keyword = false, bool system = false)
    {
      Flags = flags;
      Highlighted = highlighted;
      Keyword = keyword;
      System = system;
    }

    public TextFormattingFlags Flags { get; }
    public bool Highlighted { get; }
    public bool Keyword { get; }
    public bool System { get; }

    public bool IsHighlighted() => Highlighted;
    public bool IsKeyword() => Keyword;
    public bool IsSystem() => System;
  }

  public sealed class FormattedTextPart
  {
    public FormattedTextPart(string text, TextFormatting formatting)
    {
      Text = text;
      Formatting = formatting;
    }

    public string Text { get; }
    public TextFormatting Formatting { get; }
  }

  /// <summary>Text made of parts, each with its formatting, as the profiler's views show names.</summary>
  public sealed class FormattedText
  {
    public FormattedText(IEnumerable<FormattedTextPart> parts)
    {
      Parts = parts.ToList();
    }

    public FormattedText(string text) : this(new[] {new FormattedTextPart(text, TextFormatting.Regular)})
    {
    }

    public IReadOnlyList<FormattedTextPart> Parts { get; }

    public override string ToString() => string.Concat(Parts.Select(p => p.Text));
  }
}
