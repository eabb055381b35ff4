/*
 * Extends the client call stack with typed frames: wrapped frames, a top frame that may be null,
 * the unwrapped backend frames and async frames. The interface is covariant in TFrame.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Backend.CallStacks
{
  public interface ICallStack<out TFrame> : Client.CallStacks.ICallStack
  {
    IReadOnlyList<IStackFrame<TFrame>> Frames { get; }
    [CanBeNull]
    IStackFrame<TFrame> TopFrame { get; }

    IReadOnlyList<TFrame> RawFrames { get; }
    IReadOnlyList<IStackFrame<TFrame>> AsyncFrames { get; }
  }
}
