using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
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
    private static readonly Dictionary<Guid, Func<HashAlgorithm>> ourAlgorithms = new Dictionary<Guid, Func<HashAlgorithm>>
    {
      {new Guid("406ea660-64cf-4c82-b6f0-42d48172a799"), MD5.Create},
      {new Guid("ff1816ec-aa5e-4d10-87f7-6f4963833460"), SHA1.Create},
      {new Guid("8829d00f-11b8-4213-878b-770e8597ac16"), SHA256.Create}
    };

    private readonly Dictionary<(IDocument, Guid), byte[]> myChecksums = new Dictionary<(IDocument, Guid), byte[]>();

    /// <summary>
    /// Null for an algorithm that is not known or a document with no readable file.
    /// </summary>
    public byte[] GetOrCalculateChecksum(IDocument document, Guid algorithmId)
    {
      lock (myChecksums)
      {
        if (myChecksums.TryGetValue((document, algorithmId), out var checksum))
          return checksum;
        if (ourAlgorithms.TryGetValue(algorithmId, out var algorithm) && File.Exists(document.Moniker))
          using (var hash = algorithm())
            checksum = hash.ComputeHash(File.ReadAllBytes(document.Moniker));
        myChecksums.Add((document, algorithmId), checksum);
        return checksum;
      }
    }
  }
}
