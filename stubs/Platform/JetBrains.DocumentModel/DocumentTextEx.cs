// Stand-in for the IDE platform's documents (JetBrains.DocumentModel): changing a document's text. Plain: documents
// that live in memory change; others can't be changed here.
using System;
using JetBrains.DocumentModel.Impl;
using JetBrains.Util;

namespace JetBrains.DocumentModel
{
  public static class DocumentTextEx
  {
    public static void SetText(this IDocument document, string text) => InMemory(document).Text = text;

    public static void ReplaceText(this IDocument document, TextRange range, string text)
    {
      var inMemory = InMemory(document);
      inMemory.Text = inMemory.Text.Substring(0, range.StartOffset) + text + inMemory.Text.Substring(range.EndOffset);
    }

    private static InMemoryDocument InMemory(IDocument document) =>
      document as InMemoryDocument ?? throw new NotSupportedException("Only a document in memory can be changed here");
  }
}
