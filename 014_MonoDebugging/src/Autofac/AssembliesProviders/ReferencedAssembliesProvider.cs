/*
 * At construction, builds an array of the root assembly's direct references that pass a name
 * filter, loaded for execution and followed by the root itself; GetAssemblies returns that same
 * array each time.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Util;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class ReferencedAssembliesProvider : IInjectableAssembliesProvider
  {
    private readonly Assembly[] myAssemblies;

    public Assembly[] GetAssemblies()
    {
      return myAssemblies;
    }

    public ReferencedAssembliesProvider(Assembly rootAssembly, string assemblyNamePrefix) : this(rootAssembly, name => name.Name.StartsWith(assemblyNamePrefix))
    {
    }

    public ReferencedAssembliesProvider(Assembly rootAssembly, Func<AssemblyName, bool> filter)
    {
      var referencedAssemblies = rootAssembly.GetReferencedAssemblies();
      var relevantAssemblies = referencedAssemblies.Where(filter);
      // A filtered reference that cannot be loaded makes the constructor throw.
      myAssemblies = relevantAssemblies.Select(Assembly.Load).Concat(rootAssembly).ToArray();
    }
  }
}
