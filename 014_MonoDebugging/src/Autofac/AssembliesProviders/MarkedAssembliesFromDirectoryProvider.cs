/*
 * Finds debugger-marked assemblies in one directory in two passes. First every *.dll there is
 * loaded reflection-only, just to test for the marker attribute. Then each match is loaded for
 * execution and expanded through ProcessRootAssembly into the marked assemblies it reaches. During
 * the first pass, a reflection-only resolve handler on the current AppDomain looks for
 * dependencies the runtime cannot find, first beside the requesting assembly and then in the main
 * directory. A file that fails to load is logged and skipped, so the scan goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class MarkedAssembliesFromDirectoryProvider : MarkedAssembliesProviderBase
  {
    private readonly FileSystemPath myDirectoryPath;
    private readonly FileSystemPath myMainDirectoryPath;

    public MarkedAssembliesFromDirectoryProvider(FileSystemPath directoryPath, FileSystemPath mainDirectoryPath, ILogger logger) : base(logger)
    {
      myDirectoryPath = directoryPath;
      myMainDirectoryPath = mainDirectoryPath;
    }

    public override Assembly[] GetAssemblies()
    {
      // The whole collection runs inside Logger.DoCalculation under a descriptive label, and the
      // array built by the lambda is what is returned.
      return Logger.DoCalculation(nameof(MarkedAssembliesFromDirectoryProvider),
                                  $"Collecting marked debugger assemblies in directory {myDirectoryPath}",
                                  () =>
        {
          var assemblies = GetRootAssemblies();
          var result = new List<Assembly>();

          foreach (var assemblyFile in assemblies)
          {
            try
            {
              // Use Assembly.LoadFrom to load all assemblies (instead of ReflectionOnlyLoad)
              // to avoid troubles with loading several versions of the same assembly.
              var assembly = Assembly.LoadFrom(assemblyFile.FullPath);
              // A marked file adds itself plus the marked assemblies it reaches. Results are
              // appended without deduplication, so an assembly reached from two root files appears
              // twice.
              result.AddRange(ProcessRootAssembly(assembly));
            }
            catch (Exception e)
            {
              // Any failure for one file is logged, and the loop moves on to the next file.
              Logger.Error(e);
            }
          }

          return result.ToArray();
        });
    }

    private IEnumerable<FileSystemPath> GetRootAssemblies()
    {
      // A missing directory yields an empty list, and the resolve handler is then never attached.
      if (!myDirectoryPath.ExistsDirectory)
        return EmptyList<FileSystemPath>.Instance;

      // The handler must be attached before the reflection-only loads below, because
      // reflection-only loading does not resolve dependencies by itself. The finally block
      // detaches it even when enumeration throws.
      AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += OnReflectionOnlyAssemblyResolve;
      var result = new List<FileSystemPath>();
      try
      {
        foreach (var assemblyPath in myDirectoryPath.GetChildren("*.dll"))
        {
          try
          {
            var assemblyFile = assemblyPath.GetAbsolutePath();
            // A reflection-only load lets the attribute check read custom attribute data without
            // running any of the assembly's code.
            var assembly = Assembly.ReflectionOnlyLoadFrom(assemblyFile.FullPath);
            if (!IsDebuggerAssembly(assembly))
              continue;
            result.Add(assemblyFile);
          }
          catch (Exception e)
          {
            Logger.Error(e);
          }
        }

        return result;
      }
      finally
      {
        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= OnReflectionOnlyAssemblyResolve;
      }
    }

    // It's possible that it's hard to resolve reflection only assembly, especially if it's generated in the runtime
    // It can ruin our integration so we try to provide an extension point to specify this assembly.
    private Assembly OnReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
    {
      var assemblyName = args.Name;

      try
      {
        // First try the ordinary reflection-only load by the full display name.
        return Assembly.ReflectionOnlyLoad(assemblyName);
      }
      catch (FileNotFoundException e)
      {
        // Let debugger know in case if we will lose some features because of that.
        Logger.Warn(e);
        var assemblyShortName = assemblyName.Split(',').FirstOrDefault(assemblyName);
        var assemblyParentDir = args.RequestingAssembly.GetPath().Directory;

        // Probe the requesting assembly's directory first, then the main directory. If both return
        // null, the request stays unresolved.
        return TryLoadAssemblyFromDirectory(assemblyShortName, assemblyParentDir) ??
               TryLoadAssemblyFromDirectory(assemblyShortName, myMainDirectoryPath);
      }
      catch (Exception e)
      {
        // Any other failure is only logged, and null is returned.
        Logger.Warn("Failed to load referenced assembly " + assemblyName, e);
      }

      return null;
    }

    private Assembly TryLoadAssemblyFromDirectory(string assemblyShortName, FileSystemPath directory)
    {
      try
      {
        // Only a file named after the short name plus .dll is tried. A missing file gives null
        // without an exception.
        var assemblyPath = directory.Combine(assemblyShortName + ".dll");
        return assemblyPath.ExistsFile ? Assembly.ReflectionOnlyLoadFrom(assemblyPath.FullPath) : null;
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
