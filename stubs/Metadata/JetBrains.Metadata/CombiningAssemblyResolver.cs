// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.Impl.CombiningAssemblyResolver): asks
// resolvers in turn.
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.Metadata.Reader.Impl
{
  public class CombiningAssemblyResolver : IAssemblyResolver
  {
    private readonly IAssemblyResolver[] myResolvers;

    public CombiningAssemblyResolver(params IAssemblyResolver[] resolvers)
    {
      myResolvers = resolvers;
    }

    /// <summary>The answer of the first resolver that finds the assembly.</summary>
    public IMetadataAccess ResolveAssembly(AssemblyNameInfo name, out FileSystemPath assemblyLocation, IModuleReferenceResolveContext moduleReferenceResolveContext)
    {
      foreach (var resolver in myResolvers)
      {
        var access = resolver.ResolveAssembly(name, out assemblyLocation, moduleReferenceResolveContext);
        if (access != null || assemblyLocation != null)
          return access;
      }
      assemblyLocation = null;
      return null;
    }
  }
}
