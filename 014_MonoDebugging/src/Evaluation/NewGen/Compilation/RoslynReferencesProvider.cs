/*
 * Supplies Roslyn metadata references for evaluating code in a context. Subclasses choose the app
 * domain and the context's own assembly, and the domain manager lists the domain's references.
 */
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
      return myAppDomainsManager.GetMetadataReferencesForRoslyn(domain).ToArray();
    }


    /// <summary>
    /// The references of the context's own assembly: itself and those of the domain that it references.
    /// </summary>
    public IReadOnlyCollection<MetadataReferenceForRoslyn> GetStaticReferences(TContext context, out MetadataReferenceForRoslyn currentAssembly)
    {
      var current = GetAssemblyInfo(context)?.MetadataReferenceForRoslyn;
      currentAssembly = current;
      var references = GetReferences(context);
      // Without assembly info, every domain reference is returned and currentAssembly is null.
      if (current == null)
        return references;
      // Name matching ignores case. For example, if the current assembly references 'System.Core',
      // a domain reference with identity 'system.core' is kept, while one with no identity is
      // dropped unless it is the current assembly itself.
      var referencedNames = new HashSet<string>(current.ReferencedAssemblyNames, System.StringComparer.OrdinalIgnoreCase);
      return references.Where(x => x == current || x.Identity != null && referencedNames.Contains(x.Identity.Name)).ToArray();
    }

    protected abstract TAppDomain GetDomain(TContext context);

    /// <summary>
    /// The assembly of the code the context is in.
    /// </summary>
    protected abstract IAssemblyInfo<TAssembly, TModule> GetAssemblyInfo(TContext context);
  }
}
