/*
 * Plugs the soft debugger into the shared Roslyn references provider by telling it which app
 * domain and assembly an evaluation belongs to. The domain is the context's own. The assembly info
 * is looked up or created through the session's app domain manager, for the assembly that declares
 * the frame's method.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Mono.Debugging.Soft.Breakpoints;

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

		protected override IAssemblyInfo<AssemblyMirror, ModuleMirror> GetAssemblyInfo(SoftEvaluationContext context)
		{
			var assembly = context.Frame.Method.DeclaringType.Module.Assembly;
			return context.Session.AppDomainsManager.GetOrCreateAssemblyInfo(assembly);
		}
	}
}
