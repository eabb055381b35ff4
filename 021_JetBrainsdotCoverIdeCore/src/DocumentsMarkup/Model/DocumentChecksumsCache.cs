/*
 * Caches checksums per document and per algorithm, each tagged with the modification stamp it was
 * computed for. A cached checksum is returned only while the document's stamp is unchanged;
 * otherwise the calculator is run again and the entry is overwritten.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model
{
  /// <summary>
  /// Keeps each document's checksums for its current modification stamp.
  /// </summary>
  [SolutionComponent]
  public class DocumentChecksumsCache : IDocumentChecksumsCache
  {
    private readonly IDocumentChecksumsCalculator myCalculator;
    /// <summary>
    /// Entries are keyed weakly on the document, so the cache does not keep a closed document
    /// alive. Each value maps an algorithm id to a pair of stamp and checksum.
    /// </summary>
    private readonly ConditionalWeakTable<IDocument, Dictionary<Guid, KeyValuePair<int, byte[]>>> myChecksums =
      new ConditionalWeakTable<IDocument, Dictionary<Guid, KeyValuePair<int, byte[]>>>();

    public DocumentChecksumsCache(IDocumentChecksumsCalculator calculator)
    {
      myCalculator = calculator;
    }

    public byte[] GetOrCalculateChecksum(IDocument document, Guid algorithmId)
    {
      var checksums = myChecksums.GetOrCreateValue(document);
      // Locking the per-document dictionary serializes lookups and recomputation for one document
      // while leaving other documents free.
      lock (checksums)
      {
        var stamp = document.LastModificationStamp;
        // If the entry for this algorithm has stamp 5 and the document is now at stamp 6, the
        // checksum is computed again and stored with stamp 6.
        if (checksums.TryGetValue(algorithmId, out var cached) && cached.Key == stamp)
          return cached.Value;
        var checksum = myCalculator.Checksum(document, algorithmId);
        checksums[algorithmId] = new KeyValuePair<int, byte[]>(stamp, checksum);
        return checksum;
      }
    }
  }
}
