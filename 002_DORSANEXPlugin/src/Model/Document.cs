using System;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// A source document named by the debug symbols, with the checksum recorded at build time.
  /// </summary>
  public class Document
  {
    public Document(string path, Guid checksumAlgorithmId, [CanBeNull] byte[] checksum)
    {
      Path = path;
      ChecksumAlgorithmId = checksumAlgorithmId;
      Checksum = checksum;
    }

    public DocumentId Id { get; set; }
    public string Path { get; }
    public Guid ChecksumAlgorithmId { get; }
    [CanBeNull] public byte[] Checksum { get; }

    public override string ToString() => Path;
  }
}
