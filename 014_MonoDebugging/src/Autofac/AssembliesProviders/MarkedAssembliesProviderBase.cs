/*
 * Shared base for providers that discover assemblies carrying DebuggerAssemblyAttribute.
 * ProcessRootAssembly walks references breadth-first from a root. It keeps only marked assemblies
 * and follows only references whose files lie under the root's directory. IsDebuggerAssembly
 * compares attribute type names, so it also works on reflection-only loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public abstract class MarkedAssembliesProviderBase : IInjectableAssembliesProvider
  {
    public abstract Assembly[] GetAssemblies();

    protected ILogger Logger { get; }

    protected MarkedAssembliesProviderBase(ILogger logger)
    {
      Logger = logger;
    }

    protected List<Assembly> ProcessRootAssembly(Assembly rootAssembly)
    {
      var rootAssemblyDir = rootAssembly.GetPath().Directory;
      Logger.Verbose($"Root assembly dir: {rootAssemblyDir}");

      var bfsQueue = new Queue<Assembly>();
      bfsQueue.Enqueue(rootAssembly);

      var markedAssemblies = new HashSet<Assembly>();

      while (bfsQueue.Count > 0)
      {
        var curAssembly = bfsQueue.Dequeue();
        var curAssemblyFile = curAssembly.Location;
        Logger.Trace("Probing assembly " + curAssembly.FullName + " at " + curAssemblyFile);
        // An unmarked assembly ends its branch: it is not kept, and its references are never
        // enqueued.
        if (!IsDebuggerAssembly(curAssembly))
          continue;

        Logger.Verbose("Adding " + curAssembly.FullName + " because it's marked");
        markedAssemblies.Add(curAssembly);

        var referencedAssemblies = curAssembly.GetReferencedAssemblies();
        foreach (var referencedAssemblyName in referencedAssemblies)
        {
          try
          {
            var referencedAssembly = Assembly.Load(referencedAssemblyName);
            var referencedAssemblyDir = referencedAssembly.GetPath();

            // Only references loaded from under the root's directory are followed. With the root
            // in bin, bin/plugins/X.dll is followed, but a framework assembly is not.
            if (!rootAssemblyDir.IsPrefixOf(referencedAssemblyDir))
              continue;

            bfsQueue.Enqueue(referencedAssembly);
          }
          catch (Exception e)
          {
            Logger.Warn($"Failed to load assembly {referencedAssemblyName}: {e.Message}");
          }
        }
      }

      return markedAssemblies.ToList();
    }

    protected bool IsDebuggerAssembly(Assembly assembly)
    {
      // Matching the full type name rather than the type itself lets the attribute count when it
      // comes from a reflection-only load or from another loaded copy of this assembly.
      return assembly.CustomAttributes.FirstOrDefault(data => data.AttributeType.FullName == typeof(DebuggerAssemblyAttribute).FullName) != null;
    }
  }
}
