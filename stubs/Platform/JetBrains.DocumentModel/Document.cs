// Stand-in for the IDE platform's document model (JetBrains.DocumentModel: IDocument, DocumentRange,
// DocumentCoords, DocLine, DocColumn, IRangeMarker): text documents and ranges in them. Plain: a range marker keeps
// the range it was made with; a document keeps its text in memory and tells of each edit.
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

  /// <summary>A document holding its text in memory.</summary>
  public class Document : IDocument
  {
    private string myText;

    public Document(string text, string moniker = null)
    {
      myText = text ?? "";
      Moniker = moniker ?? "";
    }

    public string Moniker { get; }

    public event EventHandler<DocumentChangeEventArgs> DocumentChanged;

    public string GetText() => myText;

    public int GetTextLength() => myText.Length;

    public int GetLineStartOffset(Int32<DocLine> line)
    {
      var offset = 0;
      for (var i = 0; i < (int) line; i++)
      {
        offset = myText.IndexOf('\n', offset) + 1;
        if (offset == 0) throw new ArgumentOutOfRangeException(nameof(line));
      }
      return offset;
    }

    public DocumentCoords GetCoordsByOffset(int offset)
    {
      var line = 0;
      var lineStart = 0;
      for (var i = 0; i < offset && i < myText.Length; i++)
        if (myText[i] == '\n')
        {
          line++;
          lineStart = i + 1;
        }
      return new DocumentCoords((Int32<DocLine>) line, (Int32<DocColumn>) (offset - lineStart));
    }

    public void ReplaceText(TextRange range, string text)
    {
      myText = myText.Substring(0, range.StartOffset) + text + myText.Substring(range.EndOffset);
      DocumentChanged?.Invoke(this, new DocumentChangeEventArgs(range.StartOffset, range.Length, text.Length));
    }

    public override string ToString() => Moniker;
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
