/*
 * Hooks the current AppDomain's AssemblyResolve event. When a load fails, the handler asks each
 * resolver in turn for a substitute and returns the first success, or null if none succeeds.
 * Initialize subscribes at most once, guarded by an interlocked flag; Start calls it, and Dispose
 * unsubscribes. While resolvers run, the handler is taken off the event, so loads they trigger do
 * not re-enter it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Autofac;
using JetBrains.Util;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.BindingRedirects
{
  [DebuggerSessionComponent]
  public class BindingRedirectManager : IBindingRedirectManager, IStartable
  {
    private struct UnsubscribeCookie : IDisposable
    {
      private readonly BindingRedirectManager myManager;

      public UnsubscribeCookie(BindingRedirectManager manager)
      {
        myManager = manager;
        AppDomain.CurrentDomain.AssemblyResolve -= myManager.ResolveAssembly;
      }

      public void Dispose()
      {
        AppDomain.CurrentDomain.AssemblyResolve += myManager.ResolveAssembly;
      }
    }

    private readonly ILogger myLogger;
    private readonly IEnumerable<IBindingRedirectResolver> myResolvers;
    private int myIsInitialized;

    public BindingRedirectManager(ILogger logger, IEnumerable<IBindingRedirectResolver> resolvers)
    {
      myLogger = logger;
      myResolvers = resolvers;
    }

    /// <summary>
    /// Builds a manager whose only resolver is the default one.
    /// </summary>
    public static BindingRedirectManager CreateDefault(ILogger logger)
    {
      var resolvers = new IBindingRedirectResolver[]
      {
        new DefaultBindingRedirectResolver(logger),
      };

      return new BindingRedirectManager(logger, resolvers);
    }

    public void Initialize()
    {
      // Only the first caller swaps 0 to 1 and sees 0; every later caller sees 1 and returns.
      var isInitialized = Interlocked.CompareExchange(ref myIsInitialized, 1, 0);
      if (isInitialized.ToBool())
        return;

      AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

      myLogger.Info("BindingRedirectManager initialized");
    }

    public void Start()
    {
      Initialize();
    }

    private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
      using (new UnsubscribeCookie(this))
      {
        foreach (var resolver in myResolvers)
        {
          // A resolver that throws is logged and skipped, so the next resolver still gets its
          // turn.
          try
          {
            if (resolver.TryResolve(args, out var assembly))
              return assembly;
          }
          catch (Exception ex)
          {
            myLogger.Error(ex, "Failed to resolve assembly");
          }
        }
      }

      myLogger.Warn("Could not resolve assembly for args: Name = " + args.Name);
      return null;
    }

    public void Dispose()
    {
      AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;

      myLogger.Info("BindingRedirectManager disposed");
    }
  }
}
