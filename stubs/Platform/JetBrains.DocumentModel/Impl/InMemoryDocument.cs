// Stand-in for the IDE platform's documents (JetBrains.DocumentModel.Impl): a document that lives in memory only.
// Plain: it keeps its text.
using JetBrains.Util.dataStructures.TypedIntrinsics;

namespace JetBrains.DocumentModel.Impl
{
  public class InMemoryDocument : IDocument
  {
    public InMemoryDocument(string text, string moniker)
    {
      Text = text;
      Moniker = moniker;
    }

    public string Text { get; set; }
    public string Moniker { get; }

    public int GetTextLength() => Text.Length;

    public int GetLineStartOffset(Int32<DocLine> line)
    {
      var offset = 0;
      for (var i = 0; i < (int) line; i++)
        offset = Text.IndexOf('\n', offset) + 1;
      return offset;
    }

    public DocumentCoords GetCoordsByOffset(int offset)
    {
      var line = Text.Substring(0, offset).Split('\n').Length - 1;
      return new DocumentCoords((Int32<DocLine>) line, (Int32<DocColumn>) (offset - GetLineStartOffset((Int32<DocLine>) line)));
    }
  }
}
