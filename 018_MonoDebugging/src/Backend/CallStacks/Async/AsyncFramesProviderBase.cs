/*
 * Rebuilds the logical async call chain that the physical stack no longer shows. GetAsyncFrames
 * scans the physical frames, and for each one the subclass recognises as a MoveNext it reads that
 * frame's this and passes it to CalculateStateMachines. That walk goes from each state machine's
 * builder to its task, and from the task's continuation to the state machine awaiting it, yielding
 * one holder per machine found. Each holder becomes an AsyncStackFrame bound to the physical frame
 * and to the injected providers and session, which must be set before enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Backend.CallStacks.Async
{
  public abstract class AsyncFramesProviderBase<TFrame, TContext, TType, TValue> : IAsyncFramesProvider<TFrame> where TContext : EvaluationContext where TType : class where TValue : class
  {
    /// <summary>
    /// Caps the hops from one task's continuation to the next state machine, so a chain of wrappers
    /// that never reaches a state machine cannot loop forever.
    /// </summary>
    private const int AsyncChainDepthLimit = 100;

    protected ILogger Logger { get; }

    [Injected]
    public IObjectValueAdaptor<TContext, TType, TValue> Adaptor { get; protected internal set; }

    [Injected]
    public IDebuggerSessionInternal Session { get; protected internal set; }

    [Injected]
    public IStackFramePropertiesProviders<TFrame> PropertiesProviders { get; protected internal set; }

    [Injected]
    public IStackFrameValuesProviders<TFrame> ValuesProviders { get; protected internal set; }

    public AsyncFramesProviderBase(ILogger logger)
    {
      Logger = logger;
    }

    public IEnumerable<AsyncStackFrame<TFrame>> GetAsyncFrames(
      IReadOnlyList<StackFrame<TFrame>> physicalFrames,
      CancellationToken cancellationToken)
    {
      if (CollectionUtil.IsEmpty(physicalFrames)) yield break;

      var asyncIndex = 0;
      for (int frameIndex = 0; frameIndex < physicalFrames.Count; frameIndex++)
      {
        // Cancellation is checked for each physical frame and for each async frame, and it throws
        // to the enumerating caller.
        cancellationToken.ThrowIfCancellationRequested();

        var frame = physicalFrames[frameIndex];
        if (IsFrameMoveNextMethod(frame))
        {
          var ctx = CreateEvaluationContext(frame);
          ValueReference<TContext, TType, TValue> originStateMachine = Adaptor.MetadataObjectAdapter.GetPhysicalThisReference(ctx);

          // A MoveNext frame whose this can't be read adds no async frames.
          if (originStateMachine == null) continue;

          foreach (var asyncStateMachineHolder in CalculateStateMachines(originStateMachine, ctx))
          {
            cancellationToken.ThrowIfCancellationRequested();
            // Async indices start after the last physical index and go on across MoveNext frames:
            // with 5 physical frames the first async frame gets index 5.
            yield return new AsyncStackFrame<TFrame>(frame, physicalFrames.Count + asyncIndex++, asyncStateMachineHolder, PropertiesProviders, ValuesProviders, Session);
          }
        }
      }
    }

    private IEnumerable<AsyncStateMachineHolder<TContext, TType, TValue>> CalculateStateMachines(
      ValueReference<TContext, TType, TValue> originStateMachine, 
      TContext ctx)
    {
      IEvaluationOptions options = ctx.Options;
      // Stops the walk when a reference equal to one already seen comes back, as in a cycle of
      // continuations.
      var visitedStateMachines = new HashSet<ValueReference<TContext, TType, TValue>>();

      while (originStateMachine != null && !visitedStateMachines.Contains(originStateMachine))
      {
        int nextStep;
        try
        {
          // Each pass yields the machine found from the current one, not the current one itself;
          // the physical frame already shows the first.
          visitedStateMachines.Add(originStateMachine);

          ValueReference<TContext, TType, TValue> stateMachineBuilder = originStateMachine.GetChild("<>t__builder", options);
          // When the builder has an m_builder child, the task is read from there; otherwise it is
          // read from the builder itself.
          ValueReference<TContext, TType, TValue> method = stateMachineBuilder.GetChild("m_builder", options) ?? stateMachineBuilder;
            
          ValueReference<TContext, TType, TValue> continuation = method.GetChild("m_task", options);
          if (continuation == null)
          {
            // continue re-checks the loop condition, and since the current machine is already in
            // the visited set, the walk ends.
            continue;
          }
          if (Adaptor.IsNull(ctx, continuation.Value))
          {
            // A null task in the debuggee ends the chain.
            yield break;
          }
            
          continuation = continuation.GetChild("m_continuationObject", options);
          originStateMachine = null;
          
          // Each hop either finds m_stateMachine or StateMachine and stops, or steps into the
          // first that exists of _target (or Target when _target's value is null), m_continuation,
          // m_continuationObject and m_action; with none of them, or after the cap, the search
          // gives up.
          for (int depth = 0; depth < AsyncChainDepthLimit; depth++)
          {
            ValueReference<TContext, TType, TValue> smachine =
              continuation.GetChild("m_stateMachine", options) ?? 
              continuation.GetChild("StateMachine", options);

            if (smachine != null)
            {
              originStateMachine = smachine;
              break;
            }

            ValueReference<TContext, TType, TValue> target =  continuation.GetChild("_target", options); 
            if (target != null)
            {
              if (Adaptor.IsNull(ctx, target.Value))
              {
                target = continuation.GetChild("Target", options);
              }
              
              continuation = target;
              continue;
            }

            ValueReference<TContext, TType, TValue> continuation1 = continuation.GetChild("m_continuation", options);
            if (continuation1 != null)
            {
              continuation = continuation1;
              continue;
            }

            ValueReference<TContext, TType, TValue> objectValue = continuation.GetChild("m_continuationObject", options);
            if (objectValue != null)
            {
              continuation = objectValue;
              continue;
            }

            ValueReference<TContext, TType, TValue> mAction = continuation.GetChild("m_action", options); 
            if (mAction != null)
            {
              continuation = mAction;
              continue;
            }

            break;
          }

          if (originStateMachine == null)
          {
            yield break;
          }
        }
        catch (EvaluatorException)
        {
          yield break;
        }
        catch (Exception exc)
        {
          // Any other error is logged and also ends the chain.
          Logger.Error(exc, "Failed to get AsyncStateMachineHolder");
          yield break;
        }
        // This part sits outside the try because C# forbids yield return inside a try block that
        // has a catch clause.
        nextStep = -1;
        ValueReference<TContext, TType, TValue> smState = originStateMachine.GetChild("<>1__state", options);
        if (smState != null)
        {
          // The state number comes from <>1__state; without that field it stays -1.
          nextStep = smState.ObjectValue.ToPrimitive<int>();
        }
        yield return new AsyncStateMachineHolder<TContext, TType, TValue>(originStateMachine, nextStep);
      }
    }

    /// <summary>
    /// Must tell whether a physical frame runs a state machine's MoveNext method; only those frames
    /// are searched.
    /// </summary>
    protected abstract bool IsFrameMoveNextMethod(StackFrame<TFrame> frame);

    /// <summary>
    /// Must build the evaluation context in which that frame's this and the continuation chain are
    /// read.
    /// </summary>
    protected abstract TContext CreateEvaluationContext(IStackFrame<TFrame> frame);
  }
}
