/*
 * Supplies compilation info for the current frame's method and for a given type; either result may
 * be null.
 */
using JetBrains.Annotations;
using Mono.Debugging.Evaluation.NewGen.Compilation.Roslyn;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
  public interface ICompilationInfoProvider<in TContext, in TType>
    where TContext : EvaluationContext
  {
    [CanBeNull]
    MethodInfoForCompilation GetFrameInfo(TContext ctx);

    [CanBeNull]
    TypeInfoForCompilation GetTypeInfo(TContext ctx, TType type);
  }
}
