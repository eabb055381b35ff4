/*
 * Adapts the shared Roslyn references provider to the CLR debugging API by giving the base class
 * the app domain and assembly info of the function being evaluated.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using Debugger.Common.Utils;
using JetBrains.Debugger.CorApi.ValueTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.Compilation;

namespace Mono.Debugging.Win32.Evaluation.NewGen.Compilation
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorRoslynReferencesProvider :
    RoslynReferencesProvider<CorEvaluationContext, ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
  {
    public CorRoslynReferencesProvider(IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
      appDomainsManager) : base(appDomainsManager)
    {

    }

    protected override ICorDebugAppDomain GetDomain(CorEvaluationContext context)
    {
      // The domain is reached through the evaluated function's module and assembly, so it is the
      // domain that loaded that function.
      return context.Function.GetModule().GetAssembly().GetAppDomain();
    }

    protected override IAssemblyInfo<ICorDebugAssembly, ICorDebugModule> GetAssemblyInfo(CorEvaluationContext context)
    {
      var corAssembly = context.Function.GetModule().GetAssembly();
      // The app domains manager returns existing assembly info or creates it on first request.
      return context.Session.AppDomainsManager.GetOrCreateAssemblyInfo(corAssembly);
    }
  }
}
