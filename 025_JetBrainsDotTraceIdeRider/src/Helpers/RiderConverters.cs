/*
 * Converts dotTrace formatted text and method names into the Rider rich text model. Each formatted
 * part becomes one rich string whose font style comes from its formatting flags. The append
 * variants also underline highlighted parts and give keyword or system parts a theme color. They
 * write into an existing list of parts and return it for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.Icons.ThemedIcons;
using JetBrains.Application.UI.RdControls.UIAutomation;
using JetBrains.Application.UI.RdControls.UIAutomation.Styles;
using JetBrains.Common.Util;
using JetBrains.Common.Util.FormattedText;
using JetBrains.Common.UI.WPF.Theming;
using JetBrains.DotTrace.DataStructures.CallTree;
using JetBrains.DotTrace.DataStructures.Filters;
using JetBrains.IDE.UI.Extensions;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.Helpers
{
  public static class RiderConverters
  {
    /// <summary>
    /// Prefers the full method name and falls back to the short name when no full name exists.
    /// </summary>
    [NotNull]
    public static RichTextModel ToModelRichText([NotNull] this NamePair methodNamePair)
    {
      if (methodNamePair.HasFullName)
        return ToModelRichText(methodNamePair.FullName);
      return ToModelRichText(methodNamePair.ShortName);
    }

    [NotNull]
    public static RichTextModel ToModelRichText([NotNull] this FormattedText text)
    {
      return new RichTextModel(text.Parts.Select(ToModelRichString).ToList());
    }

    [NotNull]
    public static RichStringModel ToModelRichString([NotNull] this FormattedTextPart part)
    {
      return new RichStringModel(part.Text, null, null, null, EffectStyle.Default, part.Formatting.Flags.ToFontStyle());
    }

    /// <summary>
    /// Only the exact values Regular, Bold and Italic map to a font style; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static FontStyle ToFontStyle(this TextFormattingFlags formattingFlags)
    {
      switch (formattingFlags)
      {
        case TextFormattingFlags.Regular:
          return FontStyle.Regular;
        case TextFormattingFlags.Bold:
          return FontStyle.Bold;
        case TextFormattingFlags.Italic:
          return FontStyle.Italic;
        default:
          throw new ArgumentOutOfRangeException(nameof(formattingFlags), formattingFlags, null);
      }
    }

    /// <summary>
    /// Returns the same model it appended to, so calls can be chained.
    /// </summary>
    [NotNull]
    public static RichTextModel AppendFormattedText([NotNull] this RichTextModel richText,
      [NotNull] FormattedText formattedText, [CanBeNull] AbstractColor textForeground,
      EffectStyle globalEffectStyle)
    {
      richText.Parts.AppendFormattedText(formattedText, textForeground, globalEffectStyle);
      return richText;
    }

    [NotNull]
    public static ICollection<RichStringModel> AppendFormattedText(
      [NotNull] this ICollection<RichStringModel> destRichStrings,
      [NotNull] FormattedText formattedText, AbstractColor textForeground, EffectStyle globalEffectStyle)
    {
      foreach (var formattedTextPart in formattedText.Parts)
      {
        // Each part starts from the global effect and is underlined instead when it is
        // highlighted.
        var effectStyle = globalEffectStyle;
        if (formattedTextPart.Formatting.IsHighlighted())
          effectStyle = EffectStyle.Underline;
        var partForeground = textForeground;
        // System is checked after keyword, so a part marked as both gets the system frame color.
        // Parts with neither mark keep textForeground, which may be null.
        if (formattedTextPart.Formatting.IsKeyword())
          partForeground = ((DualThemeColor) JetBrains.Common.Timeline.Framework.Interface.Theming.TimelineThemeColor.KeywordForeground).ToDualColor();
        if (formattedTextPart.Formatting.IsSystem())
          partForeground = ((DualThemeColor) JetBrains.Common.Timeline.Framework.Interface.Theming.TimelineThemeColor.SystemFrameForeground).ToDualColor();
        var richStringModel = new RichStringModel(formattedTextPart.Text, partForeground, null, null, effectStyle, formattedTextPart.Formatting.Flags.ToFontStyle());

        destRichStrings.Add(richStringModel);
      }
      return destRichStrings;
    }

    /// <summary>
    /// Adds one regular-style part; with the default arguments it has no foreground and uses the
    /// default effect.
    /// </summary>
    [NotNull]
    public static ICollection<RichStringModel> AppendPlainText([NotNull] this ICollection<RichStringModel> destRichStrings,
      [NotNull] string text, AbstractColor textForeground = null, EffectStyle effectStyle = EffectStyle.Default)
    {
      var richStringModel = new RichStringModel(text, textForeground, null, null, effectStyle, FontStyle.Regular);
      destRichStrings.Add(richStringModel);
      return destRichStrings;
    }
  }
}
