/*
 * Narrows the source's Context to one EvaluationContext subtype by hiding the base property with
 * new.
 */
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Backend
{
  public interface IObjectValueSource<out TContext> : IObjectValueSource
    where TContext : EvaluationContext
  {
    new TContext Context { get; }
  }
}
