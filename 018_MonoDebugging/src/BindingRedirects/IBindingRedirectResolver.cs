/*
 * Try-pattern hook that may supply an assembly for a failed resolve event.
 */
using System;
using System.Reflection;

namespace Mono.Debugging.BindingRedirects
{
  public interface IBindingRedirectResolver
  {
    bool TryResolve(ResolveEventArgs args, out Assembly assembly);
  }
}
