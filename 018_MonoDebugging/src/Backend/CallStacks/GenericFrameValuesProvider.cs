/*
 * Supplies values for physical frames by passing the frame's evaluation context straight to the
 * adaptor for locals, parameters, this and the current exception.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Backend.CallStacks
{
  public abstract class GenericFrameValuesProvider<TFrame, TContext, TType, TValue> : StackFrameValuesProviderBase<TFrame, TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    protected GenericFrameValuesProvider(ILogger logger) : base(logger)
    {
    }

    public override bool IsApplicable (IStackFrame<TFrame> frame)
    {
      // AsyncStackFrame derives from StackFrameBase, not StackFrame, so async frames don't match
      // here.
      return frame is StackFrame<TFrame> ;
    }

    protected override IEnumerable<ValueReference<TContext, TType, TValue>> DoGetLocalVariables(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options)
    {
      return Adaptor.GetLocalVariables(ctx);
    }

    protected override IEnumerable<ValueReference<TContext, TType, TValue>> DoGetParameters(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options)
    {
      return Adaptor.GetParameters(ctx);
    }

    protected override ValueReference<TContext, TType, TValue> DoGetThisReference(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options)
    {
      return Adaptor.GetThisReference(ctx);
    }

    protected override ValueReference<TContext, TType, TValue> DoGetCurrentExceptionReference(IStackFrame<TFrame> frame, TContext ctx)
    {
      // The current exception comes from the context here, unlike async frames, which report none.
      return Adaptor.GetCurrentException(ctx);
    }
  }
}
