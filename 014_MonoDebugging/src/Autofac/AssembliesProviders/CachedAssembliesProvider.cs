/*
 * Hands out an assembly array held in a lazy value, so the array is computed once and then shared.
 */
using System;
using System.Reflection;
using JetBrains.Util;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class CachedAssembliesProvider : IInjectableAssembliesProvider
  {
    private readonly Lazy<Assembly[]> myAssembliesLazy;

    public Assembly[] GetAssemblies()
    {
      return myAssembliesLazy.Value;
    }
  }
}
