/*
 * Supplies the CorDebug pieces that shared thread tracking needs. A properties provider reads a
 * thread's id and friendly name, and a manager lists the threads of the session's CorDebug
 * process. Both are registered as per-session components for the CorDebug debugger type.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.Threads;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.Threads
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorThreadPropertiesProvider : ThreadPropertiesProviderBase<ICorDebugThread, ICorDebugFrame>
  {
    public override long GetId(ICorDebugThread thread)
    {
      return thread.GetThreadId();
    }

    public override string GetName(ICorDebugThread thread)
    {
      // The cast expects Session to be a CorDebuggerSession and throws otherwise.
      return thread.GetFriendlyThreadName((CorDebuggerSession) Session);
    }
  }

  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorThreadsManager : ThreadsManager<ICorDebugThread>
  {
    public CorThreadsManager(
        IThreadPropertiesProvider<ICorDebugThread> threadPropertiesProvider,
        CorDebuggerSession session)
        : base(threadPropertiesProvider, session)
    {
      mySession = session;
    }

    protected override IReadOnlyList<ICorDebugThread> GetEngineThreads()
    {
      // ToList captures the thread list as it is at the moment of the call.
      return mySession.CorProcess.GetThreads().ToList();
    }

    private readonly CorDebuggerSession mySession;
  }
}
