// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API, IMetadataAssembly.MetadataAccess): the
// access to an assembly's image, read from its file.
using System.IO;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Access.ILReader;

namespace JetBrains.Metadata.Reader.API
{
  public static class MetadataAssemblyAccessEx
  {
    extension(IMetadataAssembly assembly)
    {
      public IMetadataAccess MetadataAccess
      {
        get
        {
          using (var stream = File.OpenRead(assembly.Location.FullPath))
            return new ILReaderMetadataAccess(stream, assembly.Location, File.GetLastWriteTimeUtc(assembly.Location.FullPath));
        }
      }
    }
  }
}
