/*
 * Maps a failed assembly request to a replacement load. A few known framework names go to fixed
 * full identities, and System.ValueTuple and System.IO.Compression are loaded by simple name. Any
 * other name is parsed and retried by its simple name alone, which drops version, culture and key.
 * Each outcome is logged, and a null return means no replacement was found.
 */
using System;
using System.Reflection;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.BindingRedirects
{
  [DebuggerSessionComponent]
  public class DefaultBindingRedirectResolver : IBindingRedirectResolver
  {
    private readonly ILogger myLogger;

    public DefaultBindingRedirectResolver(ILogger logger)
    {
      myLogger = logger;
    }

    /// <summary>
    /// Adapts the nullable result to the try pattern that the manager loops over.
    /// </summary>
    public bool TryResolve(ResolveEventArgs args, out Assembly assembly)
    {
      assembly = TryResolve(args);
      return assembly != null;
    }

    /// <summary>
    /// Most names are matched by substring and checked in order, so the first hit decides. System.IO.FileSystem and
    /// System.IO.Compression are matched by their exact simple names, so "System.IO.FileSystem.Primitives" and
    /// "System.IO.Compression.ZipFile" take the fallback.
    /// </summary>
    private Assembly TryResolve(ResolveEventArgs args)
    {
      if (args.Name.Contains("System.Collections.Immutable"))
        return LoadAssembly("System.Collections.Immutable, Version=1.2.1.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");

      if (args.Name == "System.IO.FileSystem" || args.Name.StartsWith("System.IO.FileSystem,", StringComparison.Ordinal))
        return LoadAssembly("System.IO.FileSystem, Version=4.0.2.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");

      if (args.Name.Contains("System.Security.Cryptography.Primitives"))
        return LoadAssembly("System.Security.Cryptography.Primitives, Version=4.0.1.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");

      if (args.Name == "System.IO.Compression" || args.Name.StartsWith("System.IO.Compression,", StringComparison.Ordinal))
        return LoadAssembly("System.IO.Compression");

      // A name containing System.ValueTuple, with any version, is redirected to whichever version
      // loads by simple name.
      if (args.Name.Contains("System.ValueTuple"))
      {
        myLogger.Warn($"Failed to load {args.Name}. Use binding redirect to System.ValueTuple");
        var assembly = LoadAssembly("System.ValueTuple");
        if (assembly != null)
        {
          myLogger.Info($"{args.Name} redirected to {assembly.FullName}");
          return assembly;
        }

        myLogger.Error($"Could not redirect {args.Name}");
        return null;
      }

      var assemblyNameInfo = AssemblyNameInfo.TryParse(args.Name);
      if (assemblyNameInfo.IsNullOrEmpty())
      {
        myLogger.Error($"Could not parse assembly name: {args.Name}");
        return null;
      }

      myLogger.Warn($"Could not load assembly: {args.Name}. Try load {assemblyNameInfo.Name}");

      var loadedAssembly = LoadAssembly(assemblyNameInfo.Name);
      if (loadedAssembly == null)
      {
        myLogger.Error($"Could not load assembly: {args.Name}");
        return null;
      }

      return loadedAssembly;
    }

    private static Assembly LoadAssembly(string assemblyName)
    {
      // Assembly.Load throws on failure, for example FileNotFoundException, and the exception
      // passes up to the caller.
      return Assembly.Load(new AssemblyName(assemblyName));
    }
  }
}
