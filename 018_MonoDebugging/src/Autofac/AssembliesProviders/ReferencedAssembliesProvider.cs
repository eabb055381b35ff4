/*
 * Computes, once at construction, the root assembly plus those of its direct references that pass
 * a filter, and returns that fixed array on every call.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class ReferencedAssembliesProvider : IInjectableAssembliesProvider
  {
    [NotNull] private readonly Assembly[] myAssemblies;

    [NotNull]
    public Assembly[] GetAssemblies()
    {
      return myAssemblies;
    }

    /// <summary>
    /// The prefix match uses StartsWith(string), which compares using the current culture and is
    /// case-sensitive.
    /// </summary>
    public ReferencedAssembliesProvider([NotNull] Assembly rootAssembly, [NotNull] string assemblyNamePrefix) :
      this(rootAssembly, name => name.Name.StartsWith(assemblyNamePrefix))
    {
    }

    public ReferencedAssembliesProvider([NotNull] Assembly rootAssembly,
      [NotNull] Func<AssemblyName, bool> filter)
    {
      var referencedAssemblies = rootAssembly.GetReferencedAssemblies();
      var filteredAssemblyNames = referencedAssemblies.Where(filter);
      // Only direct references are considered, not their own references, and the root comes last.
      // A reference that fails to load makes the constructor throw.
      myAssemblies = filteredAssemblyNames.Select(Assembly.Load).Concat(rootAssembly).ToArray();
    }
  }
}
