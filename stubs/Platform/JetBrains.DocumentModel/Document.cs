// Stand-in for the IDE platform's document model (JetBrains.DocumentModel: IDocument, DocumentRange,
// DocumentCoords, DocLine, DocColumn, IRangeMarker): text documents and ranges in them. Plain: a range marker keeps
// the range it was made with; a document keeps its text in memory and tells of each edit (see DocumentImpl).
using System;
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

    /// <summary>The text as it is now.</summary>
    JetBrains.Text.IBuffer Buffer { get; }

    /// <summary>Grows with each edit.</summary>
    int LastModificationStamp { get; }

    int GetLineStartOffset(Int32<DocLine> line);

    DocumentCoords GetCoordsByOffset(int offset);

    string GetText();

    /// <summary>Puts the text in place of the range and raises DocumentChanged.</summary>
    void ReplaceText(TextRange range, string text);

    event EventHandler<DocumentChangeEventArgs> DocumentChanged;
  }

  /// <summary>An edit: the range it replaced (start, old length) and the length of the new text.</summary>
  public class DocumentChangeEventArgs : EventArgs
  {
    public DocumentChangeEventArgs(int startOffset, int oldLength, int newLength)
    {
      StartOffset = startOffset;
      OldLength = oldLength;
      NewLength = newLength;
    }

    public int StartOffset { get; }
    public int OldLength { get; }
    public int NewLength { get; }
  }

  /// <summary>A document holding its text in memory (a <see cref="Impl.DocumentImpl"/> made from its text).</summary>
  public class Document : Impl.DocumentImpl
  {
    public Document(string text, string moniker = null) : base(moniker ?? "", text ?? "")
    {
    }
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
