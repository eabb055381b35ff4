using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.CallStacks
{
  /// <summary>
  /// The physical frames of a thread, walked as the session's kind needs: chains of a live process, stack walks of a dump.
  /// </summary>
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorCallStackEnumerator : ICallStackEnumerator<ICorDebugThread, ICorDebugFrame>
  {
    private readonly CorDebuggerSession mySession;

    public CorCallStackEnumerator(CorDebuggerSession session)
    {
      mySession = session;
    }

    public IReadOnlyList<ICorDebugFrame> EnumerateFrames(ICorDebugThread thread) =>
      mySession.StackWalkerFactory.CreateStackWalker(mySession.Options.DebugKind.ToWalkerType()).Walk(thread);
  }
}
