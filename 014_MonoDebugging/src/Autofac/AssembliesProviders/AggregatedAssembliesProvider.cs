/*
 * Concatenates the assemblies of several providers into one array, asking the providers in the
 * order given on every call; duplicates across providers are kept.
 */
using System.Linq;
using System.Reflection;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class AggregatedAssembliesProvider : IInjectableAssembliesProvider
  {
    private readonly IInjectableAssembliesProvider[] myProviders;

    public AggregatedAssembliesProvider(params IInjectableAssembliesProvider[] providers)
    {
      myProviders = providers;
    }

    public Assembly[] GetAssemblies()
    {
      return myProviders.SelectMany(provider => provider.GetAssemblies()).ToArray();
    }
  }
}
