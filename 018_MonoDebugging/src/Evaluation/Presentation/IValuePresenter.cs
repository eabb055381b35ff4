/*
 * Turns a debuggee value into either a structured presentation or a plain string within a context.
 */
using Mono.Debugging.Backend;

namespace Mono.Debugging.Evaluation.Presentation
{
  public interface IValuePresenter<in TContext, in TType, in TValue>
    where TContext : EvaluationContext
  {
    ValuePresentation TargetValueToPresentation(TContext ctx, TValue obj);
    string TargetValueToString(TContext ctx, TValue obj);
  }
}
