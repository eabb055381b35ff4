/*
 * Finds assemblies in a directory that carry the debugger marker attribute and expands each one
 * into its marked dependencies. A reflection-only pass first inspects every DLL there without
 * running it and keeps the paths of the marked ones. While that pass runs, a resolve handler
 * supplies dependencies from the requesting assembly's folder or from a main folder. Each kept
 * path is then fully loaded and handed to the base class's recursive scan, and all results are
 * merged. Failures on a single file are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class MarkedAssembliesFromDirectoryProvider : MarkedAssembliesProviderBase
  {
    private readonly FileSystemPath myDirectoryPath;
    /// <summary>
    /// Fallback folder searched for a dependency when it is not found beside the assembly that
    /// requested it.
    /// </summary>
    private readonly FileSystemPath myMainDirectoryPath;

    public MarkedAssembliesFromDirectoryProvider(FileSystemPath directoryPath, FileSystemPath mainDirectoryPath,
      ILogger logger)
      : base(logger)
    {
      myDirectoryPath = directoryPath;
      myMainDirectoryPath = mainDirectoryPath;
    }

    public override Assembly[] GetAssemblies()
    {
      return Logger.DoCalculation(nameof(MarkedAssembliesFromDirectoryProvider),
        $"Collecting marked debugger assemblies in directory {myDirectoryPath}",
        () =>
        {
          // All paths are gathered before any real load, so the resolve handler is already
          // detached when full loading begins.
          var rootAssemblies = GetRootAssemblies();
          var assemblies = new List<Assembly>();
          foreach (var rootAssemblyPath in rootAssemblies)
          {
            try
            {
              var rootAssembly = Assembly.LoadFrom(rootAssemblyPath.FullPath);
              // Results from separate roots are appended without merging, so an assembly reachable
              // from two roots appears twice.
              assemblies.AddRange(ProcessRootAssembly(rootAssembly));
            }
            catch (Exception e)
            {
              // A file that fails to load or scan is logged, and the remaining roots are still
              // processed.
              Logger.Error(e);
            }
          }

          return assemblies.ToArray();
        });
    }

    private IEnumerable<FileSystemPath> GetRootAssemblies()
    {
      // A missing directory yields an empty list without registering the resolve handler.
      if (!myDirectoryPath.ExistsDirectory) return EmptyList<FileSystemPath>.Instance;

      // The handler is registered only for this scan and removed in finally, so it does not
      // outlive the call even if enumeration throws.
      AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += OnReflectionOnlyAssemblyResolve;
      var mutableResult = new List<FileSystemPath>();
      try
      {
        foreach (var fileData in myDirectoryPath.GetChildren("*.dll"))
        {
          try
          {
            var dllPath = fileData.GetAbsolutePath();
            // Reflection-only loading lets the attributes be inspected without executing code from
            // the file.
            var assembly = Assembly.ReflectionOnlyLoadFrom(dllPath.FullPath);
            if (!IsDebuggerAssembly(assembly)) continue;

            mutableResult.Add(dllPath);
          }
          catch (Exception e)
          {
            Logger.Error(e);
          }
        }
      }
      finally
      {
        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= OnReflectionOnlyAssemblyResolve;
      }

      return mutableResult;
    }

    /// <summary>
    /// Since we're using Assembly.ReflectionOnly* metthods to load assemblies, we should also help it to find root assembly's dependencies.
    /// They are in the same folder where we found root assembly.
    /// </summary>
    private Assembly OnReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
    {
      var fullName = args.Name;
      try
      {
        // Normal reflection-only probing by full name is tried first; only a missing file falls
        // through to the directory search.
        return Assembly.ReflectionOnlyLoad(fullName);
      }
      catch (FileNotFoundException e)
      {
        Logger.Warn(e);
        var simpleName = fullName.Split(new[] {','}).FirstOrDefault() ?? fullName;
        var requestingDirectory = args.RequestingAssembly.GetPath().Directory;
        // Looks beside the requesting assembly first, then in the main directory; if both return
        // null, the runtime reports the failure.
        return TryLoadAssemblyFromDirectory(simpleName, requestingDirectory) ??
               TryLoadAssemblyFromDirectory(simpleName, myMainDirectoryPath);
      }
      catch (Exception e)
      {
        Logger.Warn("Failed to load referenced assembly " + fullName, e);
      }

      // Any other failure also returns null after logging.
      return null;
    }

    private Assembly TryLoadAssemblyFromDirectory(string assemblyShortName, FileSystemPath directory)
    {
      try
      {
        var dllPath = directory.Combine(assemblyShortName + ".dll");
        // Only an exact '<name>.dll' file is tried; a missing file returns null without any log
        // entry.
        return dllPath.ExistsFile ? Assembly.ReflectionOnlyLoadFrom(dllPath.FullPath) : null;
      }
      catch (Exception e)
      {
        Logger.Warn("Failed to load referenced assembly " + assemblyShortName + " in directory " + directory.FullPath,
          e);
      }

      return null;
    }
  }
}
