// Stand-in for the IDE platform's documents (IIdeInMemoryDocumentFactory's implementation): plain: a Document holding
// the text.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DocumentModel
{
  public class IdeInMemoryDocumentFactory : IIdeInMemoryDocumentFactory
  {
    public IDocument CreateIdeDocumentFromText(Lifetime lifetime, string text, string moniker, Func<IDocument, ModificationCookie> ensureWritable) =>
      new Document(text, moniker);
  }
}
