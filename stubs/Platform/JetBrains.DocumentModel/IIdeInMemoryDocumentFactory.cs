// Stand-in for the IDE platform's documents (IIdeInMemoryDocumentFactory): makes documents that hold a text of their
// own (no file), for a lifetime.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.DocumentModel
{
  public interface IIdeInMemoryDocumentFactory
  {
    IDocument CreateIdeDocumentFromText(Lifetime lifetime, string text, string moniker, Func<IDocument, ModificationCookie> ensureWritable);
  }
}
