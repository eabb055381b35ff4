/*
 * Autofac-started session component that queues a Roslyn warm-up on the thread pool and resolves a
 * handful of framework assemblies that may fail to bind. Start hooks AppDomain.AssemblyResolve
 * before queuing the warm-up, so the handler is already in place for any loads the warm-up
 * triggers. The handler stays subscribed for the life of the AppDomain.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Mono.Debugging.Autofac;
using Mono.Debugging.Utils;
using JetBrains.Util;

namespace Mono.Debugging.Autofac
{
  [DebuggerSessionComponent(null)]
  public class RoslynWarmer : IStartable
  {
    public RoslynWarmer(ILogger logger)
    {
      Logger = logger;
    }

    public ILogger Logger { get; }

    public void Start()
    {
      AppDomain.CurrentDomain.AssemblyResolve += RoslynResolveEventHandler;

      Task.Run(() => { RoslynUtil.WarmUpRoslyn(Logger); });
    }

    private Assembly RoslynResolveEventHandler(object sender, ResolveEventArgs args)
    {
      // The handler is unhooked while it runs so that a failing Assembly.Load below cannot
      // re-enter it. The finally block hooks it back whatever the outcome.
      AppDomain.CurrentDomain.AssemblyResolve -= RoslynResolveEventHandler;
      try
      {
        // Requested names are matched by substring in this order, and the first hit wins. A name
        // that matches none of them falls through to return null, which leaves the failure to
        // other handlers or the runtime.
        if (args.Name.Contains("System.Collections.Immutable"))
          return LoadAssembly("System.Collections.Immutable, Version=1.2.1.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
        if (args.Name.Contains("System.IO.FileSystem"))
          return LoadAssembly("System.IO.FileSystem, Version=4.0.2.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
        if (args.Name.Contains("System.Security.Cryptography.Primitives"))
          return LoadAssembly("System.Security.Cryptography.Primitives, Version=4.0.1.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
        if (args.Name.Contains("System.IO.Compression"))
          return LoadAssembly("System.IO.Compression");
        if (args.Name.Contains("System.ValueTuple"))
        {
          Logger.Warn($"Failed to load {args.Name}. Use binding redirect to System.ValueTuple");
          var valueTupleAssembly = LoadAssembly("System.ValueTuple");
          if (valueTupleAssembly != null)
          {
            Logger.Info($"{args.Name} redirected to {valueTupleAssembly.FullName}");
            return valueTupleAssembly;
          }
          else
          {
            Logger.Error($"Could not redirect {args.Name}");
            return null;
          }
        }
      }
      catch (Exception e)
      {
        Logger.Error(e, $"Redirected assembly for roslyn not loaded: \"{args.Name}\"");
      }
      finally
      {
        AppDomain.CurrentDomain.AssemblyResolve += RoslynResolveEventHandler;
      }
      return null;
    }

    private static Assembly LoadAssembly(string assemblyName)
    {
      return Assembly.Load(new AssemblyName(assemblyName));
    }
  }
}
