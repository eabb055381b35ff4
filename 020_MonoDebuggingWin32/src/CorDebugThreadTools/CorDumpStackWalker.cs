/*
 * Collects a thread's frames with the ICorDebugThread3 stack walk API, the walker that
 * StackWalkerFactory returns for dumps; a thread without that interface yields an empty result
 * after an error is logged.
 */
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.CorDebugThreadTools
{
  public class CorDumpStackWalker : ICorStackWalker
  {
    private readonly ILogger myLogger = Logger.GetLogger<CorDumpStackWalker>();

    public IEnumerable<ICorDebugFrame> Walk(ICorDebugThread thread)
    {
      var thread3 = thread as ICorDebugThread3;
      if (thread3 == null)
      {
        myLogger.Error("Failed to cast ICorDebugThread to ICorDebugThread3");
        return EmptyArray<ICorDebugFrame>.Instance;
      }

      return Walk(thread3);
    }

    public IEnumerable<ICorDebugFrame> Walk(ICorDebugThread3 thread3)
    {
      var result = new List<ICorDebugFrame>();

      thread3.CreateStackWalk(out var walk)
        .AssertSucceeded("thread3.CreateStackWalk(out var walk)");
      ICorDebugFrame frame = null;

      try
      {
        // The do-while reads the current frame before the first Next, so the starting frame is
        // included; any result of Next other than S_OK ends the walk.
        do
        {
          walk.GetFrame(out frame).AssertSucceeded("walk.GetFrame(out var frame)");
          if (frame != null) result.Add(frame);
        } while (walk.Next() == HResult.S_OK);
      }
      catch (System.Exception e)
      {
        // Frames gathered before the exception are still returned.
        myLogger.Error("Failed to enumerate frames: " + e.Message);
      }

      return result;
    }
  }
}
