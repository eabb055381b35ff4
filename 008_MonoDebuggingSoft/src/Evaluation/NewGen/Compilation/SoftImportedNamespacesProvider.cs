/*
 * Supplies the namespace imports for compiling expressions by returning the NamespaceImports
 * collection from the evaluation context's options, unchanged, for every context.
 */
using System.Collections.Generic;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation.NewGen.Compilation;
using Mono.Debugging.Soft.Breakpoints;

namespace Mono.Debugging.Soft.Evaluation.NewGen.Compilation
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftImportedNamespacesProvider : IImportedNamespacesProvider<SoftEvaluationContext>
	{
		public IReadOnlyCollection<string> GetImports(SoftEvaluationContext context)
		{
			return context.Options.NamespaceImports;
		}
	}
}
