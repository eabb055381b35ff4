/*
 * Supplies the namespace imports for expression compilation straight from the context's evaluation
 * options, unfiltered.
 */
using System.Collections.Generic;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation.NewGen.Compilation;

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
