// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): convenience members over
// the raw ICorDebugProcess and ICorDebugController calls; each asserts the HRESULT.
using JetBrains.Debugger.CorApi.Utils;
using System.Collections.Generic;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugProcessEx
  {
    public static uint GetID(this ICorDebugProcess process)
    {
      Native.Check(process.GetID(out var id), "ICorDebugProcess.GetID");
      return id;
    }

    public static IEnumerable<ICorDebugAppDomain> GetAppDomains(this ICorDebugProcess process)
    {
      Native.Check(process.EnumerateAppDomains(out var appDomains), "ICorDebugProcess.EnumerateAppDomains");
      return CorEnumUtil.ReadAll<ICorDebugAppDomain>(appDomains.GetCount, appDomains.Next);
    }

    public static IEnumerable<ICorDebugThread> GetThreads(this ICorDebugController controller)
    {
      Native.Check(controller.EnumerateThreads(out var threads), "ICorDebugController.EnumerateThreads");
      return CorEnumUtil.ReadAll<ICorDebugThread>(threads.GetCount, threads.Next);
    }

    public static bool HasQueuedCallbacks(this ICorDebugController controller, ICorDebugThread thread)
    {
      Native.Check(controller.HasQueuedCallbacks(thread, out var queued), "ICorDebugController.HasQueuedCallbacks");
      return queued;
    }

    /// <summary>Sets every thread (but one) running and resumes the controller.</summary>
    public static void ContinueAllThreads(this ICorDebugController controller, ICorDebugThread exceptThis = null, bool outOfBand = false)
    {
      Native.Check(controller.SetAllThreadsDebugState(CorDebugThreadState.THREAD_RUN, exceptThis), "ICorDebugController.SetAllThreadsDebugState");
      Native.Check(controller.Continue(outOfBand ? 1 : 0), "ICorDebugController.Continue");
    }
  }
}
