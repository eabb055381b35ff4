// Stand-in for the IDE platform's text controls (JetBrains.TextControl.ISyntaxHighlighting): the colours of the text at
// an offset of an editor.
using JetBrains.TextControl.DocumentMarkup;

namespace JetBrains.TextControl
{
  public interface ISyntaxHighlighting
  {
    void GetAttributesForOffset(ITextControl textControl, int offset, out HighlighterAttributes attributes);
  }
}
