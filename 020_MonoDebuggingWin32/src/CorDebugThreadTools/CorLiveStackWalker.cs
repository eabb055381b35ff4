/*
 * Collects a thread's frames for a live process by walking its chains and taking frames only from
 * chains reported as managed, so unmanaged chains contribute nothing.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.CorDebugThreadTools
{
  public class CorLiveStackWalker : ICorStackWalker
  {
    private readonly ILogger myLogger = Logger.GetLogger<CorLiveStackWalker>();

    public unsafe IEnumerable<ICorDebugFrame> Walk(ICorDebugThread thread)
    {
      var frames = new List<ICorDebugFrame>();

      try
      {
        var chains = thread.GetChains();
        foreach (var chain in chains)
        {
          int isManaged = 0;
          chain.IsManaged(&isManaged)
            .AssertSucceeded("chain.IsManaged(&isManaged)");
          // A COM failure for one chain is logged and skipped, so the frames of the other chains
          // are still collected.
          if (isManaged != 0)
            try
            {
              var framesOfChain = chain.GetFrames();
              frames.AddRange(framesOfChain);
            }
            catch (COMException e)
            {
              myLogger.Warn("Failed to enumerate frames of chain: " + e.Message);
            }
        }
      }
      catch (COMException e)
      {
        // If enumerating the chains fails, any frames already added are returned.
        myLogger.Warn("Failed to enumerate chains of thread: " + e.Message);
      }

      return frames;
    }
  }
}
