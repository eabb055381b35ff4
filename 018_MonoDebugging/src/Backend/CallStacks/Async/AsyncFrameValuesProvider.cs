/*
 * Reads the values shown for an async stack frame from the state machine stored in the frame's
 * holder rather than from the physical frame. IsApplicable accepts only AsyncStackFrame instances,
 * and every Do method relies on that by casting through GetAsyncFrame. Locals and parameters both
 * come from the state machine's child references and are told apart by their names. The current
 * exception is never reported.
 */
using System.Collections.Generic;
using JetBrains;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Backend.CallStacks.Async
{
  public abstract class AsyncFrameValuesProvider<TFrame, TContext, TType, TValue> : StackFrameValuesProviderBase<TFrame, TContext, TType, TValue> 
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    protected AsyncFrameValuesProvider(ILogger logger) : base (logger)
    {
    }
    
    public override bool IsApplicable (IStackFrame<TFrame> frame)
    {
      return frame is AsyncStackFrame<TFrame> ;
    }
    
    /// <summary>
    /// Both casts throw InvalidCastException unless the frame is an AsyncStackFrame whose holder
    /// uses the same context, type and value arguments.
    /// </summary>
    protected static (AsyncStackFrame<TFrame> AsyncStackFrame, AsyncStateMachineHolder<TContext, TType, TValue> AsyncStateMachineHolder) GetAsyncFrame(IStackFrame<TFrame> frame)
    {
      var asyncFrame = (AsyncStackFrame<TFrame>)frame;
      var asyncStateMachineHolder = (AsyncStateMachineHolder<TContext, TType, TValue>)asyncFrame.AsyncStateMachineHolder;
      return (asyncFrame, asyncStateMachineHolder);
    }

    protected override ValueReference<TContext, TType, TValue> DoGetCurrentExceptionReference(IStackFrame<TFrame> frame, TContext ctx)
    {
      return null;
    }

    protected override IEnumerable<ValueReference<TContext, TType, TValue>> DoGetLocalVariables(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options)
    {
      var (_, asyncStateMachineHolder) = GetAsyncFrame(frame);
      var stateMachine = asyncStateMachineHolder.StateMachine;
      if (stateMachine == null) yield break;
      // Children are listed with the context's options rather than with the options argument.
      foreach (ValueReference<TContext, TType, TValue> childReference in stateMachine.GetChildReferences(ctx.Options))
      {
        int firstOpeningAngle = childReference.Name.IndexOf('<');
        int firstClosingAngle = childReference.Name.IndexOf('>');
        // A name counts as a local only if it starts with '<' and its first '>' comes after at
        // least one character: '<count>5__1' has '>' at 6 and passes, while '<>1__state' has it at
        // 1 and is skipped.
        if (firstOpeningAngle == 0  && firstClosingAngle > 1)
        {
          yield return childReference;
        }
      }
    }

    protected override IEnumerable<ValueReference<TContext, TType, TValue>> DoGetParameters(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options)
    {
      var (_, asyncStateMachineHolder) = GetAsyncFrame(frame);
      var stateMachine = asyncStateMachineHolder.StateMachine;
      if (stateMachine == null) yield break;
      foreach (ValueReference<TContext, TType, TValue> childReference in stateMachine.GetChildReferences(ctx.Options))
      {
        // Names without any '<', such as 'value', are returned as parameters.
        if (!childReference.Name.Contains('<'))
        {
          yield return childReference;
        }
      }
    }

    protected override ValueReference<TContext, TType, TValue> DoGetThisReference(IStackFrame<TFrame> frame, TContext ctx, IEvaluationOptions options)
    {
      // The hoisted 'this' is read from the awaiting method's state machine, not from the physical MoveNext frame's.
      var (_, asyncStateMachineHolder) = GetAsyncFrame(frame);
      // Value is read once; a missing state machine or a null value in the debuggee gives no this
      // reference.
      var stateMachine = asyncStateMachineHolder.StateMachine?.Value;
      if (stateMachine == null || Adaptor.IsNull(ctx, stateMachine)) return null;
      return Adaptor.MetadataObjectAdapter.GetHoistedThisReference(ctx, Adaptor.GetValueType(ctx, stateMachine), stateMachine);
    }
  }
}
