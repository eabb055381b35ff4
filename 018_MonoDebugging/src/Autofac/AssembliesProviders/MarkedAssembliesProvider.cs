/*
 * Collects the marked debugger assemblies reachable from an already loaded root assembly, using
 * the base class's recursive scan.
 */
using System.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class MarkedAssembliesProvider : MarkedAssembliesProviderBase
  {
    private readonly Assembly myRootAssembly;

    public MarkedAssembliesProvider(Assembly rootAssembly, ILogger logger)
      : base(logger)
    {
      myRootAssembly = rootAssembly;
    }

    public override Assembly[] GetAssemblies()
    {
      // If the root itself is unmarked, the scan adds nothing and the result is empty.
      return Logger.DoCalculation(nameof(MarkedAssembliesProvider), "Collecting marked debugger assemblies",
        () => ProcessRootAssembly(myRootAssembly).ToArray());
    }
  }
}
