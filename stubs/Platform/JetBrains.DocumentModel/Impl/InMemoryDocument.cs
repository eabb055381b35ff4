// Stand-in for the IDE platform's documents (JetBrains.DocumentModel.Impl.InMemoryDocument): a document that lives in
// memory only: a DocumentImpl of its text.
using JetBrains.Util;

namespace JetBrains.DocumentModel.Impl
{
  public class InMemoryDocument : DocumentImpl
  {
    public InMemoryDocument(string text, string moniker) : base(moniker, text ?? "")
    {
    }

    /// <summary>The whole text; setting it replaces the text as one edit.</summary>
    public string Text
    {
      get => GetText();
      set => ReplaceText(new TextRange(0, GetTextLength()), value ?? "");
    }
  }
}
