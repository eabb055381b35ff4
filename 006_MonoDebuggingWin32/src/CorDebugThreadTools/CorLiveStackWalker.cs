/*
 * Walks a thread's stack chain by chain. It asks the thread for its chains, skips the unmanaged
 * ones, and appends the frames of each managed chain in the order the chains are listed. When
 * tracing is on, a chain-enumeration failure returns an empty list and a frame-enumeration failure
 * skips that chain, and a summary with the thread's debug and user states is logged at the end.
 */
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Interop.WinApi;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.CorDebugThreadTools
{
  public class CorLiveStackWalker : ICorStackWalker
  {
    private readonly ILogger myLogger = Logger.GetLogger<CorLiveStackWalker>();

    public IReadOnlyList<ICorDebugFrame> Walk(ICorDebugThread thread)
    {
      var result = new List<ICorDebugFrame>();
      var (hr, chains) = thread.GetChainsSafe();
      if (hr.FAILED() && myLogger.IsTraceEnabled())
      {
        myLogger.Trace(
          $"Failed to enumerate chains for thread {thread.GetThreadId()}: {hr.GetFullMessageForHr()}");
        return EmptyList<ICorDebugFrame>.Instance;
      }

      foreach (var chain in chains)
      {
        chain.IsManaged(out var isManaged).AssertSucceeded("chain.IsManaged(&isManaged)");
        // Only chains that report managed code contribute frames.
        if (isManaged == 0)
          continue;
        
        var (getFramesHr, frames) = chain.GetFramesSafe();
        if (getFramesHr.FAILED() && myLogger.IsTraceEnabled())
        {
          myLogger.Trace($"Failed to enumerate frames of chain: {getFramesHr.GetFullMessageForHr()}");
          continue;
        }

        result.AddRange(frames);
      }

      if (myLogger.IsTraceEnabled())
      {
        // Diagnostic only: the extra state queries run just when trace logging is enabled.
        thread.GetDebugState(out var state).AssertSucceeded("thread.GetDebugState(&state)");
        thread.GetUserState(out var userState)
          .AssertSucceeded("thread.GetUserState(&userState)");
        myLogger.Trace(
          $"Walking stack of thread {thread.GetThreadId()} finished, debug state: {state}, user state: {userState}, frames: {result.Count}");
      }

      return result;
    }
  }
}
