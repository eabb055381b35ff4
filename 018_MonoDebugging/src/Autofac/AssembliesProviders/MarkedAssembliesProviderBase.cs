using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  /// <summary>
  /// Shared marked-assembly discovery for providers.
  /// </summary>
  public abstract class MarkedAssembliesProviderBase : IInjectableAssembliesProvider
  {
    public abstract Assembly[] GetAssemblies();
    protected ILogger Logger { get; }

    protected MarkedAssembliesProviderBase(ILogger logger)
    {
      Logger = logger;
    }

    /// <summary>
    /// We're not loading main debugger assembly, we're injecting only debugger assemblies dependencies (which are on the same directory on main assembly).
    /// This method scans all referenced assemblies of the main assembly (recursively) and adds if it's on the same directory and it's also a debugger assembly. 
    /// </summary>
    protected List<Assembly> ProcessRootAssembly(Assembly rootAssembly)
    {
      // Only references located under this directory are followed, so shared framework or host
      // libraries are never collected.
      var rootAssemblyDirectory = rootAssembly.GetPath().Directory;
      Logger.Verbose($"Root assembly dir: {rootAssemblyDirectory}");
      var queue = new Queue<Assembly>();
      queue.Enqueue(rootAssembly);
      var result = new HashSet<Assembly>();
      // Breadth-first walk; unmarked assemblies are dequeued but neither added nor expanded, so
      // marking must be unbroken along the chain.
      while (queue.Count > 0)
      {
        var current = queue.Dequeue();
        var location = current.Location;
        Logger.Trace("Probing assembly " + current.FullName + " at " + location);
        if (IsDebuggerAssembly(current))
        {
          Logger.Verbose("Adding " + current.FullName + " because it's marked");
          // The set drops duplicates reached through several paths, though already-visited
          // assemblies may be expanded again; result order is not guaranteed.
          result.Add(current);
          var referencedAssemblies = current.GetReferencedAssemblies();
          foreach (var referencedAssemblyName in referencedAssemblies)
          {
            try
            {
              var referencedAssembly = Assembly.Load(referencedAssemblyName);
              var referencedAssemblyPath = referencedAssembly.GetPath();
              // We're adding dependencies which are near root assembly
              if (!rootAssemblyDirectory.IsPrefixOf(referencedAssemblyPath)) continue;

              queue.Enqueue(referencedAssembly);
            }
            catch (Exception e)
            {
              Logger.Warn($"Failed to load assembly {referencedAssemblyName}: {e.Message}");
            }
          }
        }
      }

      return result.ToList();
    }

    protected bool IsDebuggerAssembly(Assembly assembly)
    {
      try
      {
        // We're saving a mention of debugger attribute in this ugly way because it should be loaded into another app domain.
        return assembly.CustomAttributes.FirstOrDefault(data =>
          data.AttributeType.FullName == typeof(DebuggerAssemblyAttribute).FullName) != null;
      }
      catch (Exception e)
      {
        // It may happen if file was removed during GetCustomAttributesData call.
        Logger.Warn($"Failed to read attributes of an assembly {assembly}: {e.Message}. Skipping it.");
        return false;
      }
    }
  }
}
