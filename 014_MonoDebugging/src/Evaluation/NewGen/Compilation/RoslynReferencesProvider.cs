using System.Collections.Generic;
using System.Linq;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
  public abstract class RoslynReferencesProvider<TContext, TAppDomain, TAssembly, TModule> :
    IRoslynReferencesProvider<TContext>
    where TContext : EvaluationContext
  {
    private readonly IAppDomainsManager<TAppDomain, TAssembly, TModule> myAppDomainsManager;


    protected RoslynReferencesProvider(IAppDomainsManager<TAppDomain, TAssembly, TModule> appDomainsManager)
      => myAppDomainsManager = appDomainsManager;


    public IReadOnlyCollection<MetadataReferenceForRoslyn> GetReferences(TContext context)
    {
      var domain = GetDomain(context);
      // ToArray takes a snapshot, so callers get a fixed collection even if the domain's
      // references change later.
      return myAppDomainsManager.GetMetadataReferencesForRoslyn(domain).ToArray();
    }


    /// <summary>
    /// Subclasses pick which app domain's references Roslyn compiles against for this context.
    /// </summary>
    protected abstract TAppDomain GetDomain(TContext context);
  }
}
