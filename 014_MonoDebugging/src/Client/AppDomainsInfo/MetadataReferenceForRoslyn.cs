/*
 * Wraps one assembly for Roslyn from whichever source it has, preferring an existing Roslyn
 * AssemblyMetadata, then a metadata stream, then a file path. The PortableExecutableReference is
 * built on first use and cached. The identity and referenced names are parsed once from the raw PE
 * image with System.Reflection.Metadata and cached. A failed parse is cached as a null identity
 * with no references. Dispose releases the stream and any disposable metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using JetBrains.Util;
using Microsoft.CodeAnalysis;

namespace Mono.Debugging.Client.AppDomainsInfo
{
  public class MetadataReferenceForRoslyn : IDisposable
  {
    public FileSystemPath Location { get; }
    /// <summary>
    /// Typed as object. Only a Roslyn AssemblyMetadata stored here is used as a source.
    /// </summary>
    public object AssemblyMetadata { get; set; }
    public Stream MetadataStream { get; set; }

    public MetadataReferenceForRoslyn(FileSystemPath location, object assemblyMetadata = null)
    {
      Location = location;
      AssemblyMetadata = assemblyMetadata;
    }

    private PortableExecutableReference myReference;
    /// <summary>
    /// Null until ReadIdentity has run once, whether that run succeeded or failed.
    /// </summary>
    private (AssemblyIdentity Identity, string[] References)? myIdentity;

    /// <summary>
    /// True when there is nothing to read the assembly from.
    /// </summary>
    public bool IsEmpty => Location.IsNullOrEmpty() && MetadataStream == null && !(AssemblyMetadata is Microsoft.CodeAnalysis.AssemblyMetadata);

    /// <summary>
    /// The reference Roslyn compiles against: from the given assembly metadata, the metadata stream or the file.
    /// </summary>
    public PortableExecutableReference Reference => myReference ?? (myReference = CreateReference());

    /// <summary>
    /// The assembly's identity, read from its metadata; null when it cannot be read.
    /// </summary>
    public AssemblyIdentity Identity => ReadIdentity().Identity;

    /// <summary>
    /// Simple names of the assemblies this one references.
    /// </summary>
    public IReadOnlyCollection<string> ReferencedAssemblyNames => ReadIdentity().References;

    private PortableExecutableReference CreateReference()
    {
      // Given metadata takes precedence. The location, if there is one, is only attached as the
      // reference's file path.
      if (AssemblyMetadata is Microsoft.CodeAnalysis.AssemblyMetadata metadata)
        return metadata.GetReference(filePath: Location.IsNullOrEmpty() ? null : Location.FullPath);
      if (MetadataStream != null)
      {
        // Rewind, because the stream may already have been read, for example by ReadStream.
        MetadataStream.Position = 0;
        // leaveOpen keeps the stream usable for ReadStream. The created metadata is stored so that
        // later calls reuse it and Dispose releases it.
        var created = Microsoft.CodeAnalysis.AssemblyMetadata.CreateFromStream(MetadataStream, leaveOpen: true);
        AssemblyMetadata = created;
        return created.GetReference(filePath: Location.IsNullOrEmpty() ? null : Location.FullPath);
      }
      // With neither metadata nor a stream, the file at Location is the source.
      return MetadataReference.CreateFromFile(Location.FullPath);
    }

    private (AssemblyIdentity Identity, string[] References) ReadIdentity()
    {
      if (myIdentity != null) return myIdentity.Value;
      try
      {
        // The stream takes priority over the file. The whole image is copied into memory for
        // PEReader.
        var image = MetadataStream != null ? ReadStream() : File.ReadAllBytes(Location.FullPath);
        using (var peReader = new PEReader(ImmutableArray.Create(image)))
        {
          var reader = peReader.GetMetadataReader();
          var definition = reader.GetAssemblyDefinition();
          // An empty public key blob means the assembly has no public key, so hasPublicKey is
          // false.
          var publicKey = reader.GetBlobContent(definition.PublicKey);
          var identity = new AssemblyIdentity(reader.GetString(definition.Name), definition.Version,
            reader.GetString(definition.Culture), publicKey, hasPublicKey: !publicKey.IsEmpty);
          var references = reader.AssemblyReferences.Select(x => reader.GetString(reader.GetAssemblyReference(x).Name)).ToArray();
          myIdentity = (identity, references);
        }
      }
      catch (Exception)
      {
        // Any failure, such as a missing file or a stream that is not a PE image, is cached, so
        // the read is never retried.
        myIdentity = (null, new string[0]);
      }
      return myIdentity.Value;
    }

    private byte[] ReadStream()
    {
      // Rewind so that the whole image is copied, wherever the stream was left.
      MetadataStream.Position = 0;
      using (var copy = new MemoryStream())
      {
        MetadataStream.CopyTo(copy);
        return copy.ToArray();
      }
    }

    public void Dispose()
    {
      MetadataStream?.Dispose();
      (AssemblyMetadata as IDisposable)?.Dispose();
    }
  }
}
