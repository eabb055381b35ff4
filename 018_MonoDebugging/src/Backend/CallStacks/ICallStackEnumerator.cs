/*
 * Turns a backend thread into its list of raw frames; it is contravariant in thread and covariant
 * in frame.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Backend.CallStacks
{
  public interface ICallStackEnumerator<in TThread, out TFrame>
  {
    IReadOnlyList<TFrame> EnumerateFrames(TThread thread);
  }
}
