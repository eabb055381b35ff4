/*
 * Ties the shared Roslyn references logic to the soft debugger by naming the app domain to use,
 * the one held in the evaluation context, and handing the app domains manager to the base class.
 */
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftRoslynReferencesProvider : RoslynReferencesProvider<SoftEvaluationContext, AppDomainMirror, AssemblyMirror, ModuleMirror>
  {
    public SoftRoslynReferencesProvider(IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror> appDomainsManager) : base(appDomainsManager)
    {
    }

    protected override AppDomainMirror GetDomain(SoftEvaluationContext context)
    {
      return context.Domain;
    }
  }
}
