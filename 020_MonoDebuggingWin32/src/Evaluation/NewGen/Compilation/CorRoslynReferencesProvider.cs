/*
 * Gives the Roslyn references base class the app domain of the context's function, found through
 * that function's module and assembly; the base class does the rest with the app domains manager
 * passed in.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.Compilation;

namespace Mono.Debugging.Win32.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorRoslynReferencesProvider : RoslynReferencesProvider<CorEvaluationContext,
    ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
  {
    public CorRoslynReferencesProvider(
      IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule> appDomainsManager)
      : base(appDomainsManager)
    {
    }

    protected override ICorDebugAppDomain GetDomain(CorEvaluationContext context)
    {
      return context.Function.GetModule().GetAssembly().GetAppDomain();
    }
  }
}
