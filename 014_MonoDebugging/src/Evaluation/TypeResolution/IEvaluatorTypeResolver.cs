/*
 * Maps an identifier found at a source location to a type name within an evaluation context; the
 * result may be null.
 */
using JetBrains.Annotations;
using Debugger.Common.CallStacks;

namespace Mono.Debugging.Evaluation.TypeResolution
{
  public interface IEvaluatorTypeResolver<in TContext> {
    [CanBeNull]
    string Resolve([NotNull] TContext ctx, [NotNull] string identifier, SourceLocation location);
  }
}
