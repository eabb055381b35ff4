// Stand-in for the IDE platform's document model (JetBrains.DocumentModel: IDocument, TextRange, DocumentRange,
// DocumentCoords, DocLine, DocColumn, IRangeMarker): text documents and ranges in them. Plain: a range marker keeps
// the range it was made with.
using JetBrains.Util.dataStructures.TypedIntrinsics;

namespace JetBrains.DocumentModel
{
  /// <summary>Tag of zero-based line numbers.</summary>
  public sealed class DocLine
  {
  }

  /// <summary>Tag of zero-based column numbers.</summary>
  public sealed class DocColumn
  {
  }

  public interface IDocument
  {
    /// <summary>Names the document; for a document of a file, its path.</summary>
    string Moniker { get; }

    int GetTextLength();

    /// <summary>The text as it is now.</summary>
    JetBrains.Text.IBuffer Buffer { get; }

    /// <summary>Grows with each edit.</summary>
    int LastModificationStamp { get; }

    int GetLineStartOffset(Int32<DocLine> line);

    DocumentCoords GetCoordsByOffset(int offset);
  }

  public struct DocumentCoords
  {
    public DocumentCoords(Int32<DocLine> line, Int32<DocColumn> column)
    {
      Line = line;
      Column = column;
    }

    public Int32<DocLine> Line { get; }
    public Int32<DocColumn> Column { get; }

    public override string ToString() => $"({Line}:{Column})";
  }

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

    public override string ToString() => IsValid ? $"({StartOffset}:{EndOffset})" : "(invalid)";
  }

  public struct DocumentRange
  {
    public DocumentRange(IDocument document, TextRange textRange)
    {
      Document = document;
      TextRange = textRange;
    }

    /// <summary>The empty range at the offset.</summary>
    public DocumentRange(IDocument document, int offset) : this(document, new TextRange(offset, offset))
    {
    }

    public DocumentRange Shift(int delta) => new DocumentRange(Document, new TextRange(TextRange.StartOffset + delta, TextRange.EndOffset + delta));

    public IDocument Document { get; }
    public TextRange TextRange { get; }
    public bool IsValid() => Document != null && TextRange.IsValid;
  }

  /// <summary>A range that follows the edits of its document.</summary>
  public interface IRangeMarker
  {
    bool IsGreedyToLeft { get; set; }
    bool IsGreedyToRight { get; set; }
    bool ReallyGreedy { get; set; }
    bool IsValid { get; }
    DocumentRange DocumentRange { get; }
  }

  internal sealed class RangeMarker : IRangeMarker
  {
    public RangeMarker(DocumentRange range)
    {
      DocumentRange = range;
    }

    public bool IsGreedyToLeft { get; set; }
    public bool IsGreedyToRight { get; set; }
    public bool ReallyGreedy { get; set; }
    public bool IsValid => DocumentRange.IsValid();
    public DocumentRange DocumentRange { get; }
  }
}
