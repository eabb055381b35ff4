/*
 * An immutable record of a source document: its path, a checksum algorithm id, and a checksum byte
 * array that may be null.
 */
using System;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Dal
{
  public class Document
  {
    public Document(string path, Guid checksumAlgorithmId, [CanBeNull] byte[] checksum)
    {
      Path = path;
      ChecksumAlgorithmId = checksumAlgorithmId;
      Checksum = checksum;
    }

    public string Path { get; }
    public Guid ChecksumAlgorithmId { get; }
    [CanBeNull] public byte[] Checksum { get; }
  }
}
