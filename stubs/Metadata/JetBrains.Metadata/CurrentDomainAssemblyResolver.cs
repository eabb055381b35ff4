// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils.CurrentDomainAssemblyResolver,
// IAssemblyLoader): lets the current AppDomain find assemblies through a loader of the caller's.
using System;
using System.Reflection;

namespace JetBrains.Metadata.Utils
{
  public interface IAssemblyLoader
  {
    /// <summary>The loaded assembly of the display name, or null.</summary>
    Assembly GetAssemblyByName(string fullAssemblyName);
  }

  public static class CurrentDomainAssemblyResolver
  {
    /// <summary>Until the result is disposed, an assembly the AppDomain can't find itself is asked of the loader.</summary>
    public static IDisposable WithKnownAssemblies(IAssemblyLoader loader)
    {
      ResolveEventHandler handler = (sender, args) => loader.GetAssemblyByName(args.Name);
      AppDomain.CurrentDomain.AssemblyResolve += handler;
      return new Cookie(() => AppDomain.CurrentDomain.AssemblyResolve -= handler);
    }

    private sealed class Cookie : IDisposable
    {
      private Action myDispose;

      public Cookie(Action dispose)
      {
        myDispose = dispose;
      }

      public void Dispose()
      {
        myDispose?.Invoke();
        myDispose = null;
      }
    }
  }
}
