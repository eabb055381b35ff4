using System.Collections.Generic;
using JetBrains.DocumentModel;
using JetBrains.Util;

namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  /// <summary>
  /// Turns the line and column ranges of PDB statements into text ranges of a document, by the lines the document had
  /// when the ranges were recorded.
  /// </summary>
  public static class PdbStatementRangesConverter
  {
    public static DocumentLineInfo[] GetDocumentLinesInfo(IDocument document)
    {
      var text = document.Buffer.GetText();
      var lines = new List<DocumentLineInfo>();
      var lineStart = 0;
      for (var i = 0; i < text.Length; i++)
      {
        if (text[i] != '\n' && text[i] != '\r') continue;
        lines.Add(new DocumentLineInfo(lineStart, i - lineStart));
        if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
        lineStart = i + 1;
      }
      lines.Add(new DocumentLineInfo(lineStart, text.Length - lineStart));
      return lines.ToArray();
    }

    /// <summary>
    /// Lines and columns count from 1, the end column is exclusive; columns past a line's end stop at it. Invalid when
    /// a line is not there.
    /// </summary>
    public static TextRange GetTextRange(DocumentLineInfo[] linesInfo, int startLine, int startColumn, int endLine, int endColumn)
    {
      if (startLine < 1 || endLine < startLine || endLine > linesInfo.Length)
        return TextRange.InvalidRange;
      return new TextRange(GetOffset(linesInfo[startLine - 1], startColumn), GetOffset(linesInfo[endLine - 1], endColumn));
    }

    private static int GetOffset(DocumentLineInfo line, int column) =>
      line.StartOffset + System.Math.Min(System.Math.Max(column - 1, 0), line.Length);
  }
}
