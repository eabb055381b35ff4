// Stand-in for the IDE platform's documents (JetBrains.DocumentModel): setting a document's whole text, as one edit.
using JetBrains.Util;

namespace JetBrains.DocumentModel
{
  public static class DocumentTextEx
  {
    public static void SetText(this IDocument document, string text) => document.ReplaceText(new TextRange(0, document.GetTextLength()), text ?? "");
  }
}
