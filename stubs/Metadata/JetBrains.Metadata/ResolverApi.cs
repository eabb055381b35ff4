// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API assembly resolution): finds the
// assembly a reference names.
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.Metadata.Reader.API
{
  public interface IAssemblyResolver
  {
    /// <summary>The assembly the name refers to: either its opened metadata, or (where the resolver only finds
    /// files) null with the file's location. Both null where it is not found.</summary>
    IMetadataAccess ResolveAssembly(AssemblyNameInfo name, out FileSystemPath assemblyLocation, IModuleReferenceResolveContext moduleReferenceResolveContext);
  }

  /// <summary>A reference resolved without a referencing module.</summary>
  public sealed class EmptyResolveContext : IModuleReferenceResolveContext
  {
  }
}
