/*
 * Keeps an in-memory map from assembly name to metadata that is already open, and answers resolve
 * requests only from that map, so a lookup never touches the file system. Callers register
 * assemblies with AddAssembly before any resolution.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;

using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace Mono.Debugging.Evaluation.Metadata {
  public class CachedAssembliesResolverByName : IAssemblyResolver {
    /// <summary>
    /// SimpleNameComparer decides which names count as the same key, so registering a matching name
    /// again replaces the earlier access.
    /// </summary>
    private readonly Dictionary<AssemblyNameInfo, IMetadataAccess> cachedAssemblies =
        new Dictionary<AssemblyNameInfo, IMetadataAccess>(AssemblyNameExtensions.SimpleNameComparer.Default);
    public void AddAssembly([NotNull] AssemblyNameInfo name, [NotNull] IMetadataAccess access) {
      if (name == null) { throw new ArgumentNullException("name"); }
      if (access == null) { throw new ArgumentNullException("access"); }

      cachedAssemblies[name] = access;
    }

    /// <summary>
    /// Returns the cached access, or null when no matching name was registered; the location is
    /// always null because no path is kept.
    /// </summary>
    public IMetadataAccess ResolveAssembly(AssemblyNameInfo name, out FileSystemPath assemblyLocation,
        IModuleReferenceResolveContext moduleReferenceResolveContext) {
      assemblyLocation = null;

      IMetadataAccess access;
      if (cachedAssemblies.TryGetValue(name, out access)) {
        return access;
      }
      return null;
    }

    public void DumpDebugInformation(IndentedTextWriter textWriter) {
      textWriter.WriteLine("Cached assemblies:");
      // Writes each key/value pair in its ToString form, one line per entry.
      foreach (var kvp in cachedAssemblies) {
        textWriter.WriteLine(kvp);
      }
    }
  }
}
