using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;

namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  /// <summary>
  /// The checksums of the documents' files with the algorithms that debug symbols name (MD5, SHA1, SHA256), so
  /// that a document can be matched to the source a module was built from. Each is computed once.
  /// </summary>
  [SolutionComponent]
  public class DocumentChecksumsCache : IDocumentChecksumsCache
  {
    private readonly Dictionary<(IDocument, Guid), byte[]> myChecksums = new Dictionary<(IDocument, Guid), byte[]>();

    /// <summary>
    /// Null for an algorithm that is not known or can't be used here, or a document with no readable file.
    /// </summary>
    public byte[] GetOrCalculateChecksum(IDocument document, Guid algorithmId)
    {
      lock (myChecksums)
      {
        if (myChecksums.TryGetValue((document, algorithmId), out var checksum))
          return checksum;
        if (!ChecksumAlgorithmsHelper.IsForbiddenAlgorithm(algorithmId) && File.Exists(document.Moniker))
          using (var hash = ChecksumAlgorithmsHelper.CreateHashAlgorithm(algorithmId))
            checksum = hash.ComputeHash(File.ReadAllBytes(document.Moniker));
        myChecksums.Add((document, algorithmId), checksum);
        return checksum;
      }
    }
  }
}
