// Stand-in for the IDE platform's document markup (JetBrains.TextControl.DocumentMarkup: IDocumentMarkupManager,
// IDocumentMarkup, IHighlighter, IHighlighterTooltipProvider, AreaType, ErrorStripeAttributes): the highlighters
// of a document.
using System.Collections.Generic;
using JetBrains.DocumentModel;
using JetBrains.Util;
using JetBrains.UI.RichText;

namespace JetBrains.TextControl.DocumentMarkup
{
  public interface IDocumentMarkupManager
  {
    IDocumentMarkup GetMarkupModel(IDocument document);
  }

  public interface IDocumentMarkup
  {
    IEnumerable<IHighlighter> GetHighlightersEnumerable(string key);

    IHighlighter AddHighlighter(string key, TextRange range, AreaType areaType, int layer, string attributeId,
      ErrorStripeAttributes errorStripeAttributes, IHighlighterTooltipProvider tooltipProvider, object gutterMark, object adornment);

    void RemoveHighlighter(IHighlighter highlighter);
  }

  public interface IHighlighter
  {
    object UserData { get; set; }

    /// <summary>The range now, after the edits made since the highlighter was added.</summary>
    TextRange Range { get; }

    bool IsValid { get; }
  }

  public interface IHighlighterTooltipProvider
  {
    bool ShouldShowTooltip(IHighlighter highlighter);
    string GetTooltip(IHighlighter highlighter);
    bool ShouldShowRichTooltip(IHighlighter highlighter);
    RichTextBlock GetRichTooltip(IHighlighter highlighter);
    bool RichTooltipShouldBeAutoContrasted { get; }
    bool ShouldShowTooltipForErrorStripe(IHighlighter highlighter);
    string GetTooltipForErrorStripe(IHighlighter highlighter);
  }

  public enum AreaType
  {
    EXACT_RANGE
  }

  public sealed class ErrorStripeAttributes
  {
    public static readonly ErrorStripeAttributes Empty = new ErrorStripeAttributes();
  }
}
