// Stand-in for the IDE platform's document markup (JetBrains.TextControl.DocumentMarkup.DocumentMarkupManager):
// the highlighters of each document. Plain: a markup keeps the highlighters added to it, at their ranges as added.
using System.Collections.Generic;
using System.Linq;
using JetBrains.DocumentModel;
using JetBrains.Util;

namespace JetBrains.TextControl.DocumentMarkup
{
  public class DocumentMarkupManager : IDocumentMarkupManager
  {
    private readonly Dictionary<IDocument, IDocumentMarkup> myMarkups = new Dictionary<IDocument, IDocumentMarkup>();

    public IDocumentMarkup GetMarkupModel(IDocument document)
    {
      lock (myMarkups)
      {
        if (!myMarkups.TryGetValue(document, out var markup))
          myMarkups.Add(document, markup = new Markup());
        return markup;
      }
    }

    private sealed class Markup : IDocumentMarkup
    {
      private readonly List<(string Key, Highlighter Highlighter)> myHighlighters = new List<(string, Highlighter)>();

      public IEnumerable<IHighlighter> GetHighlightersEnumerable(string key)
      {
        lock (myHighlighters) return myHighlighters.Where(h => h.Key == key).Select(h => h.Highlighter).ToArray();
      }

      public IEnumerable<IHighlighter> GetHighlightersEnumerable()
      {
        lock (myHighlighters) return myHighlighters.Select(h => h.Highlighter).ToArray();
      }

      /// <summary>
      /// This stub keeps only the key, range and tooltip provider and ignores the area type, layer,
      /// attribute id, error-stripe attributes, gutter mark and adornment, unlike the platform,
      /// which uses them to draw the highlighter.
      /// </summary>
      public IHighlighter AddHighlighter(string key, TextRange range, AreaType areaType, int layer, string attributeId,
        ErrorStripeAttributes errorStripeAttributes, IHighlighterTooltipProvider tooltipProvider, object gutterMark, object adornment)
      {
        var highlighter = new Highlighter(range, tooltipProvider);
        lock (myHighlighters) myHighlighters.Add((key, highlighter));
        return highlighter;
      }

      public void RemoveHighlighter(IHighlighter highlighter)
      {
        lock (myHighlighters) myHighlighters.RemoveAll(h => h.Highlighter == highlighter);
        ((Highlighter) highlighter).IsValid = false;
      }
    }

    private sealed class Highlighter : IHighlighter
    {
      private readonly IHighlighterTooltipProvider myTooltipProvider;

      public Highlighter(TextRange range, IHighlighterTooltipProvider tooltipProvider)
      {
        Range = range;
        myTooltipProvider = tooltipProvider;
      }

      public bool HasToolTip => myTooltipProvider != null;

      /// <summary>The provider's rich tooltip.</summary>
      public object ToolTip => myTooltipProvider?.GetRichTooltip(this);

      public object UserData { get; set; }
      public TextRange Range { get; }
      public bool IsValid { get; set; } = true;
    }
  }
}
