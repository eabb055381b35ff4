using System;
using System.IO;
using JetBrains.Util;

namespace Mono.Debugging.Client.AppDomainsInfo
{
  /// <summary>
  /// Owns the metadata stream and, when it is disposable, the assembly metadata object; both are
  /// released on Dispose.
  /// </summary>
  public class MetadataReferenceForRoslyn : IDisposable
  {
    public FileSystemPath Location { get; }
    public object AssemblyMetadata { get; set; }
    public Stream MetadataStream { get; set; }

    public MetadataReferenceForRoslyn(FileSystemPath location, object assemblyMetadata = null)
    {
      Location = location;
      AssemblyMetadata = assemblyMetadata;
    }

    public void Dispose()
    {
      // Either member may be null, so each is disposed only if present.
      MetadataStream?.Dispose();
      (AssemblyMetadata as IDisposable)?.Dispose();
    }
  }
}
