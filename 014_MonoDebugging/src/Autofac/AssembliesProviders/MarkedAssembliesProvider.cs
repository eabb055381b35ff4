/*
 * Collects the debugger-marked assemblies reachable from one given root assembly by running the
 * shared breadth-first walk inside a logged calculation; the root is included only if it is marked
 * itself.
 */
using System.Linq;
using System.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Autofac.AssembliesProviders
{
  public class MarkedAssembliesProvider : MarkedAssembliesProviderBase
  {
    private readonly Assembly myRootAssembly;

    public MarkedAssembliesProvider(Assembly rootAssembly, ILogger logger) : base(logger)
    {
      myRootAssembly = rootAssembly;
    }

    public override Assembly[] GetAssemblies()
    {
      return Logger.DoCalculation(nameof(MarkedAssembliesProvider), "Collecting marked debugger assemblies",
                                  () => ProcessRootAssembly(myRootAssembly).ToArray());
    }
  }
}
