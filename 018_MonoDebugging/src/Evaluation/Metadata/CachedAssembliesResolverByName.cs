/*
 * Resolves assembly references only from an in-memory dictionary filled by AddAssembly, so
 * AddAssembly must run first. Keys compare through SimpleNameComparer, so names that are equal
 * under it share one entry, and a later registration replaces the earlier access.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace Mono.Debugging.Evaluation.Metadata
{
  public class CachedAssembliesResolverByName: IAssemblyResolver
  {
    private readonly Dictionary<AssemblyNameInfo, IMetadataAccess> cachedAssemblies = new Dictionary<AssemblyNameInfo, IMetadataAccess>(AssemblyNameExtensions.SimpleNameComparer.Default);


    public void AddAssembly([NotNull] AssemblyNameInfo name, [NotNull] IMetadataAccess access)
    {
      if(name == null) throw new ArgumentNullException(nameof(name));
      if(access == null) throw new ArgumentNullException(nameof(access));
      cachedAssemblies[name] = access;
    }


    public IMetadataAccess ResolveAssembly(AssemblyNameInfo name, out FileSystemPath assemblyLocation, IModuleReferenceResolveContext moduleReferenceResolveContext)
    {
      // No file location is reported, even when the name is found.
      assemblyLocation = null;
      // An unregistered name gives null rather than an exception.
      if(cachedAssemblies.TryGetValue(name, out var assembly))
        return assembly;

      return null;
    }


    public void DumpDebugInformation(IndentedTextWriter textWriter)
    {
      textWriter.WriteLine("Cached assemblies:");
      foreach(var pair in cachedAssemblies)
        textWriter.WriteLine(pair);
    }
  }
}
