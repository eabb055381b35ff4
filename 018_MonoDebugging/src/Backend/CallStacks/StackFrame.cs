/*
 * Represents a physical frame by its index into the parent call stack, where index 0 is the top,
 * and looks up its raw frame and caller there on each access.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Client;

namespace Mono.Debugging.Backend.CallStacks
{
  public class StackFrame<TFrame> : StackFrameBase<TFrame>
  {
    private readonly ICallStack<TFrame> myParentCallStack;

    public override TFrame Frame => myParentCallStack.RawFrames[Index];

    public override IStackFrame<TFrame> CallerFrame
    {
      get
      {
        IReadOnlyList<IStackFrame<TFrame>> frames = myParentCallStack.Frames;
        // The caller is the next index: with three frames, index 1 gets frames[2], while index 2,
        // the bottom, gets null.
        return frames.Count<=Index+1?null:frames[Index+1];
      }
    }
    

    public StackFrame(ICallStack<TFrame> parentCallStack, int index, IStackFramePropertiesProviders<TFrame> framePropertiesProviders, IStackFrameValuesProviders<TFrame> valuesProviders, IDebuggerSessionInternal session) : base(index, framePropertiesProviders, valuesProviders, session)
    {
      myParentCallStack = parentCallStack;
    }
  }
}
