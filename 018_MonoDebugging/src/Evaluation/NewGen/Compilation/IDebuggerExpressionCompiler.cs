/*
 * Declares the compilation contracts used by expression evaluation. A compiler reports through
 * CanCompile whether it handles a context. It compiles an expression against frame method info, or
 * a display string against type info. Two providers supply imported namespaces and Roslyn metadata
 * references for a context.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.Compilation.Roslyn;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
  public interface IDebuggerExpressionCompiler<in TContext>
    where TContext : EvaluationContext
  {
    bool CanCompile(TContext context);

    ICompilationResult CompileExpression(TContext ctx, [NotNull] MethodInfoForCompilation methodInfoForCompilation,
      string exp);

    ICompilationResult CompileDisplayString(TContext ctx,
      [NotNull] TypeInfoForCompilation typeInfoForCompilation, string exp);
  }
  public interface IImportedNamespacesProvider<in TContext>
    where TContext : EvaluationContext
  {
    IReadOnlyCollection<string> GetImports(TContext context);
  }
  public interface IRoslynReferencesProvider<in TContext>
    where TContext : EvaluationContext
  {
    IReadOnlyCollection<MetadataReferenceForRoslyn> GetReferences(TContext context);
    /// <summary>
    /// Besides the static reference set, this reports the current assembly's reference through an
    /// out parameter.
    /// </summary>
    IReadOnlyCollection<MetadataReferenceForRoslyn> GetStaticReferences(TContext context,
      out MetadataReferenceForRoslyn currentAssembly);
  }
}
