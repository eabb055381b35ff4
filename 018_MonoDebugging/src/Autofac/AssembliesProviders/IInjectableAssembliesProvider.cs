/*
 * Contract for a source of assemblies, returned as an array on request.
 */
using System.Reflection;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public interface IInjectableAssembliesProvider
  {
    Assembly[] GetAssemblies();
  }
}
