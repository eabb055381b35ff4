// Stand-in for the IDE's IL viewer (JetBrains.ReSharper.ExternalSources.ILViewer.RangeTree: the text range of a
// sequence point).
using System;
using JetBrains.DocumentModel;
using JetBrains.Util;
using JetBrains.Util.dataStructures.TypedIntrinsics;

namespace JetBrains.ReSharper.ExternalSources.ILViewer.RangeTree
{
  public static class SequencePointCoordsEx
  {
    /// <summary>The text range of one-based lines and columns, as debug symbols give them; invalid when they fall
    /// outside the document.</summary>
    public static TextRange TextRangeFromSequencePointCoords(this IDocument document, Int32<DocLine> startLine, Int32<DocColumn> startColumn,
      Int32<DocLine> endLine, Int32<DocColumn> endColumn)
    {
      try
      {
        var start = document.GetLineStartOffset((Int32<DocLine>) ((int) startLine - 1)) + (int) startColumn - 1;
        var end = document.GetLineStartOffset((Int32<DocLine>) ((int) endLine - 1)) + (int) endColumn - 1;
        return start >= 0 && end <= document.GetTextLength() ? new TextRange(start, end) : TextRange.InvalidRange;
      }
      catch (ArgumentOutOfRangeException)
      {
        return TextRange.InvalidRange;
      }
    }
  }
}
