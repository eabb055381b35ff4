/*
 * Pairs a state machine reference with its state number, which AsyncFramesProviderBase reads from
 * <>1__state or sets to -1 when that field is missing.
 */
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Backend.CallStacks.Async
{
  public class AsyncStateMachineHolder<TContext, TType, TValue> : IAsyncStateMachineHolder
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    public ValueReference<TContext, TType, TValue> StateMachine { get; }

    public int State { get; }

    public AsyncStateMachineHolder(ValueReference<TContext, TType, TValue> stateMachine, int state)
    {
      StateMachine = stateMachine;
      State = state;
    }
  }
}
