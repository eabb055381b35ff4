using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Client.AppDomainsInfo
{
  /// <summary>
  /// Pairs a metadata assembly with its raw metadata bytes and whether those bytes come with a PE
  /// header.
  /// </summary>
  public class ModuleMetadata
  {
    public IMetadataAssembly MetadataAssembly { get; }
    public byte[] Metadata { get; }
    public bool HasPeHeader { get; }

    public ModuleMetadata(IMetadataAssembly metadataAssembly, byte[] metadata, bool hasPeHeader)
    {
      MetadataAssembly = metadataAssembly;
      Metadata = metadata;
      HasPeHeader = hasPeHeader;
    }
  }
}
