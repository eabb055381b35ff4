/*
 * Combines several assembly providers into one, returning their results concatenated in the order
 * the providers were passed.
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
      // Each inner provider is asked again on every call, and duplicates across providers are
      // kept.
      return myProviders.SelectMany(provider => provider.GetAssemblies()).ToArray();
    }
  }
}
