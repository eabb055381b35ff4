// Stand-in for the IDE platform's document model (JetBrains.DocumentModel: IDocument, DocumentRange,
// DocumentCoords, DocLine, DocColumn, IRangeMarker): text documents and ranges in them. Plain: a range marker keeps
// the range it was made with.
using JetBrains.Util;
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

  public struct DocumentRange
  {
    public DocumentRange(IDocument document, TextRange textRange)
    {
      Document = document;
      TextRange = textRange;
    }

    public IDocument Document { get; }
    public TextRange TextRange { get; }
    public bool IsValid => Document != null && TextRange.IsValid;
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
    public bool IsValid => DocumentRange.IsValid;
    public DocumentRange DocumentRange { get; }
  }
}
