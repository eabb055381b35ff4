/*
 * Lists a thread's stack frames for the shared call stack code by returning ThreadMirror.GetFrames
 * directly, without filtering or reordering.
 */
using System.Collections.Generic;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Soft.Breakpoints;

namespace Mono.Debugging.Soft.CallStacks
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftCallStackEnumerator : ICallStackEnumerator<ThreadMirror, StackFrame>
  {
    public IReadOnlyList<StackFrame> EnumerateFrames(ThreadMirror thread)
    {
      return thread.GetFrames();
    }
  }
}
