/*
 * Wraps another assembly provider so its list is computed once, and the same array is returned on
 * every later call.
 */
using System;
using System.Reflection;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class CachedAssembliesProvider : IInjectableAssembliesProvider
  {
    private readonly Lazy<Assembly[]> myAssembliesLazy;

    /// <summary>Asks the inner provider once, on the first call.</summary>
    public CachedAssembliesProvider(IInjectableAssembliesProvider inner)
    {
      // Lazy in its default mode runs the factory once even under concurrent first calls, and
      // caches an exception thrown by the inner provider.
      myAssembliesLazy = new Lazy<Assembly[]>(inner.GetAssemblies);
    }

    public Assembly[] GetAssemblies()
    {
      return myAssembliesLazy.Value;
    }
  }
}
