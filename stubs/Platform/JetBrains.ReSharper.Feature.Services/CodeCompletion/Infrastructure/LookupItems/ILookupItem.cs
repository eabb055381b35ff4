// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.ILookupItem): an item of a lookup:
// its name, how it matches the typed text, what it writes into the document when completed, its tooltip; it holds user
// data.
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.TextControl;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems
{
  public interface ILookupItem : IUserDataHolder
  {
    RichText DisplayName { get; }

    /// <summary>Made for one prefix by a dynamic completion source.</summary>
    bool IsDynamic { get; }

    /// <summary>How the item matches, or null.</summary>
    MatchingResult Match(PrefixMatcher prefixMatcher, ITextControl textControl);

    /// <summary>Writes the item into the document in place of the range, then the suffix.</summary>
    void Accept(ITextControl textControl, TextRange nameRange, LookupItemInsertType insertType, Suffix suffix, ISolution solution,
      bool keepCaretStill);

    RichTextBlock GetTooltipText(ITextControl textControl, ISolution solution);
  }
}
