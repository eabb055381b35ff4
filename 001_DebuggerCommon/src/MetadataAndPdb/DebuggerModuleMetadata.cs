using System;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;

namespace Debugger.Common.MetadataAndPdb
{
  /// <summary>
  /// Pairs a metadata assembly with its raw bytes, whether those bytes are a whole PE image (with a PE header) and
  /// the file it was loaded from.
  /// </summary>
  public class DebuggerModuleMetadata
  {
    public IMetadataAssembly MetadataAssembly { get; }
    public byte[] Bytes { get; }
    public bool IsFullAssembly { get; }
    [CanBeNull] public FileSystemPath AssemblyLocation { get; }

    public DebuggerModuleMetadata(IMetadataAssembly metadataAssembly, byte[] bytes, bool isFullAssembly, [CanBeNull] FileSystemPath assemblyLocation = null)
    {
      MetadataAssembly = metadataAssembly;
      Bytes = bytes;
      IsFullAssembly = isFullAssembly;
      AssemblyLocation = assemblyLocation;
    }

    /// <summary>
    /// A reader of method bodies over the module's PE image; only a full assembly has one.
    /// </summary>
    [NotNull]
    public ImageBodyReaderCookie CreateImageBodyReader() => new ImageBodyReaderCookie(IsFullAssembly ? new ImageBodyReader(MetadataAssembly) : null);

    public sealed class ImageBodyReaderCookie : IDisposable
    {
      public ImageBodyReaderCookie([CanBeNull] ImageBodyReader reader)
      {
        Reader = reader;
      }

      [CanBeNull] public ImageBodyReader Reader { get; }

      public void Dispose()
      {
      }
    }
  }

  /// <summary>
  /// The metadata and symbol bytes of one module, as an edit-and-continue compiler needs them.
  /// </summary>
  public class MetadataAndPdbHolderHolder
  {
    public MetadataAndPdbHolderHolder(Guid mvid, [CanBeNull] byte[] metadata, [CanBeNull] byte[] pdb)
    {
      Mvid = mvid;
      Metadata = metadata;
      Pdb = pdb;
    }

    public Guid Mvid { get; }
    [CanBeNull] public byte[] Metadata { get; }
    [CanBeNull] public byte[] Pdb { get; }
  }
}
