/*
 * Declares the lookup of a document's checksum under a hash algorithm's id.
 */
using System;
using JetBrains.DocumentModel;

namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  public interface IDocumentChecksumsCache
  {
    byte[] GetOrCalculateChecksum(IDocument document, Guid algorithmId);
  }
}
