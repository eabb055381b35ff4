using System;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using JetBrains.Annotations;
using JetBrains.Lifetimes;

namespace Debugger.Common.SymReaders
{
  /// <summary>
  /// The metadata of a module that symbol readers need: the runtime's metadata import interface, or the metadata
  /// read from the module's bytes.
  /// </summary>
  public interface IMetadataImportHolder
  {
    Guid Mvid { get; }

    /// <summary>
    /// The runtime's metadata import COM object; null when the holder was made from bytes.
    /// </summary>
    [CanBeNull]
    object MetadataImport { get; }

    [CanBeNull]
    MetadataReader MetadataReader { get; }
  }

  public class MetadataImportHolder : IMetadataImportHolder
  {
    [NotNull]
    public static readonly IMetadataImportHolder Empty = new MetadataImportHolder(Lifetime.Eternal, null, Guid.Empty);

    public MetadataImportHolder(Lifetime lifetime, [CanBeNull] object metadataImport, Guid mvid)
    {
      MetadataImport = metadataImport;
      Mvid = mvid;
    }

    private MetadataImportHolder(MetadataReader reader)
    {
      MetadataReader = reader;
      Mvid = reader.GetGuid(reader.GetModuleDefinition().Mvid);
    }

    public Guid Mvid { get; }
    public object MetadataImport { get; }
    public MetadataReader MetadataReader { get; }

    /// <summary>
    /// Reads the metadata of a whole PE image, or of bare metadata bytes; the reader lives as long as the lifetime.
    /// </summary>
    [NotNull]
    public static IMetadataImportHolder Create(Lifetime lifetime, [NotNull] byte[] bytes, bool isFullAssembly)
    {
      if (isFullAssembly)
      {
        var peReader = new PEReader(new MemoryStream(bytes));
        lifetime.OnTermination(peReader);
        return new MetadataImportHolder(peReader.GetMetadataReader());
      }

      var provider = MetadataReaderProvider.FromMetadataImage(System.Collections.Immutable.ImmutableArray.Create(bytes));
      lifetime.OnTermination(provider);
      return new MetadataImportHolder(provider.GetMetadataReader());
    }
  }
}
