/*
 * Represents one logical async frame. It borrows the physical MoveNext frame it was found on for
 * its raw frame, and carries the state machine holder that value providers read instead of that
 * frame's locals.
 */
using JetBrains.Annotations;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Backend.CallStacks.Async
{
  public class AsyncStackFrame<TFrame> : StackFrameBase<TFrame>
  {
    [NotNull]
    public IAsyncStateMachineHolder AsyncStateMachineHolder { get; }

    [NotNull]
    private readonly IStackFrame<TFrame> myMoveNextMethodFrame;

    public override TFrame Frame => myMoveNextMethodFrame.Frame;

    /// <summary>
    /// Async frames report no caller, unlike physical frames.
    /// </summary>
    public override IStackFrame<TFrame> CallerFrame => null;

    public AsyncStackFrame(
      [NotNull] IStackFrame<TFrame> moveNextMethodFrame,
      int index,
      [NotNull] IAsyncStateMachineHolder asyncStateMachineHolder,
      [NotNull] IStackFramePropertiesProviders<TFrame> framePropertiesProviders,
      [NotNull] IStackFrameValuesProviders<TFrame> valuesProviders, 
      [NotNull] IDebuggerSessionInternal debuggerSession) : base(index, framePropertiesProviders, valuesProviders, debuggerSession)
    {
      myMoveNextMethodFrame = moveNextMethodFrame;
      AsyncStateMachineHolder = asyncStateMachineHolder;
    }
  }
}
