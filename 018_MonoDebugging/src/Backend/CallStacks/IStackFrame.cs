/*
 * Typed stack frame that wraps a non-null backend frame and links to a caller frame that may be
 * null.
 */
using JetBrains.Annotations;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Backend.CallStacks
{
  public interface IStackFrame<out TFrame> : Client.CallStacks.IStackFrame
  {
    [NotNull]
    TFrame Frame { get; }
    [CanBeNull]
    IStackFrame<TFrame> CallerFrame { get; }
  }
}
