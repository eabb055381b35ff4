/*
 * Declares contracts for document checksums computed with a chosen algorithm id: one fetched or
 * calculated per document, and one calculated from a document or a stream.
 */
namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model
{
  using System;
  using DocumentModel;

  public interface IDocumentChecksumsCache : Common.Ide.Core.DocumentsMarkup.IDocumentChecksumsCache
  {
    byte[] GetOrCalculateChecksum(IDocument document, Guid algorithmId);
  }

  public interface IDocumentChecksumsCalculator
  {
    byte[] Checksum(IDocument document, Guid algorithmId);
    byte[] Checksum(System.IO.Stream stream, Guid algorithmId);
  }
}
