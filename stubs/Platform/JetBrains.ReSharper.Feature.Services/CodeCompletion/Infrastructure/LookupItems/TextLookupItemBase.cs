// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems.TextLookupItemBase): an item that
// completes to a text of its own: it matches by that text and writes it (and the suffix) over the range it is given.
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.TextControl;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems
{
  public abstract class TextLookupItemBase : UserDataHolder, ILookupItem
  {
    protected TextLookupItemBase(string text, bool isDynamic = false)
    {
      Text = text;
      IsDynamic = isDynamic;
    }

    public string Text { get; }

    public virtual RichText DisplayName => new RichText(Text);

    public bool IsDynamic { get; }

    public virtual MatchingResult Match(PrefixMatcher prefixMatcher, ITextControl textControl) => prefixMatcher.Match(Text);

    public virtual void Accept(ITextControl textControl, TextRange nameRange, LookupItemInsertType insertType, Suffix suffix,
      ISolution solution, bool keepCaretStill)
    {
      var text = Text + suffix.Text;
      textControl.Document.ReplaceText(nameRange, text);
      if (!keepCaretStill)
        textControl.Caret.MoveTo(nameRange.StartOffset + text.Length);
    }

    public virtual RichTextBlock GetTooltipText(ITextControl textControl, ISolution solution) => null;

    public override string ToString() => Text;
  }
}
