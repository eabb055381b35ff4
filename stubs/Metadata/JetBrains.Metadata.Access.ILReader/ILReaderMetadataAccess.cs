// Stand-in for the maker's metadata library (JetBrains.Metadata.Access.ILReader.ILReaderMetadataAccess): the metadata
// of an assembly image read from a stream, kept in memory so the stream may be closed at once.
using System;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using JetBrains.Util;

namespace JetBrains.Metadata.Access.ILReader
{
  public sealed class ILReaderMetadataAccess : IMetadataAccess, IDisposable
  {
    /// <param name="stream">Read to its end here.</param>
    /// <param name="location">Where the image came from, or null for one made in memory.</param>
    /// <param name="timestamp">When the image was taken.</param>
    /// <param name="logger">Unused; reading errors are thrown.</param>
    public ILReaderMetadataAccess(Stream stream, FileSystemPath location, DateTime timestamp, ILogger logger = null)
    {
      using (var copy = new MemoryStream())
      {
        stream.CopyTo(copy);
        Image = copy.ToArray();
      }
      Location = location;
      Timestamp = timestamp;
      using (var peReader = new PEReader(new MemoryStream(Image)))
      {
        var reader = peReader.GetMetadataReader();
        Mvid = reader.GetGuid(reader.GetModuleDefinition().Mvid);
      }
    }

    /// <summary>The whole image, as read from the stream.</summary>
    public byte[] Image { get; }
    public FileSystemPath Location { get; }
    public DateTime Timestamp { get; }
    public Guid Mvid { get; }

    public void Dispose()
    {
    }
  }
}
