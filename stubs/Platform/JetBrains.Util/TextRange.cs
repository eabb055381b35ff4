// Stand-in for the maker's utility library (JetBrains.Util.TextRange): a range of offsets in a text; its callers name
// it under JetBrains.Util (it stood in JetBrains.DocumentModel before parts 034 and 038).
using JetBrains.DocumentModel;

namespace JetBrains.Util
{
  public struct TextRange
  {
    public static readonly TextRange InvalidRange = new TextRange(-1, -1);

    public TextRange(int startOffset, int endOffset)
    {
      StartOffset = startOffset;
      EndOffset = endOffset;
    }

    public int StartOffset { get; }
    public int EndOffset { get; }
    public int Length => EndOffset - StartOffset;
    public bool IsValid => StartOffset >= 0 && EndOffset >= StartOffset;

    /// <summary>A marker of this range in the document.</summary>
    public IRangeMarker CreateRangeMarker(IDocument document) => new RangeMarker(new DocumentRange(document, this));

    /// <summary>Whether the offset lies in the range or at its end (a caret after the last character).</summary>
    public bool Contains(int offset) => StartOffset <= offset && offset <= EndOffset;

    public override string ToString() => IsValid ? $"({StartOffset}:{EndOffset})" : "(invalid)";
  }
}
