/*
 * Collects a thread's frames with the ICorDebugThread3 stack-walk API; when that interface is not
 * available, it logs an error and returns an empty list.
 */
using System;
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.CorDebugThreadTools
{
  public class CorDumpStackWalker : ICorStackWalker
  {
    private readonly ILogger myLogger = Logger.GetLogger<CorDumpStackWalker>();
    
    public IReadOnlyList<ICorDebugFrame> Walk(ICorDebugThread thread)
    {
      if (thread.QI<ICorDebugThread3>() is { } thread3)
        return Walk(thread3);
      
      myLogger.Error("Failed to cast ICorDebugThread to ICorDebugThread3");
      return EmptyArray<ICorDebugFrame>.Instance;
    }

    public IReadOnlyList<ICorDebugFrame> Walk(ICorDebugThread3 thread3)
    {
      var result = new List<ICorDebugFrame>();
      thread3.CreateStackWalk(out var walk).AssertSucceeded("thread3.CreateStackWalk(out var walk)");
      try
      {
        // The current frame is read before Next is called, so the walk's starting frame is
        // included. The loop ends as soon as Next returns anything other than S_OK (0).
        do
        {
          walk.GetFrame(out var frame).AssertSucceeded("walk.GetFrame(out var frame)");
          // In a do-while loop, continue jumps to the Next call, so null frames are skipped and
          // the walk still moves on.
          if (frame == null)
            continue;
          
          result.Add(frame);
        } while (walk.Next() == 0);
      }
      catch (Exception e)
      {
        myLogger.Error("Failed to enumerate frames: " + e.Message);
      }

      return result;
    }
  }
}
