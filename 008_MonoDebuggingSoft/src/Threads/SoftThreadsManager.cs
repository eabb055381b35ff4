/*
 * Gives the generic threads manager the current debuggee threads, taken from the session's virtual
 * machine and copied into a new list on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.Threads;

namespace Mono.Debugging.Soft.Threads
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftThreadsManager : ThreadsManager<ThreadMirror>
  {
    private readonly SoftDebuggerSession mySession;

    public SoftThreadsManager(IThreadPropertiesProvider<ThreadMirror> threadPropertiesProvider, SoftDebuggerSession session) : base(threadPropertiesProvider, session)
    {
      mySession = session;
    }

    protected override IReadOnlyList<ThreadMirror> GetEngineThreads() => mySession.VirtualMachine.GetThreads().ToList();
  }
}
