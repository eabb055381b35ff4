// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): convenience members over
// the raw ICorDebugThread, ICorDebugChain, ICorDebugStepper and ICorDebugEval calls; each asserts the HRESULT,
// the *Safe and Try* forms answer the failure instead.
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.SharpGenUtil;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugThreadEx
  {
    public static uint GetThreadId(this ICorDebugThread thread)
    {
      Native.Check(thread.GetID(out var id), "ICorDebugThread.GetID");
      return id;
    }

    public static ICorDebugProcess GetProcess(this ICorDebugThread thread)
    {
      Native.Check(thread.GetProcess(out var process), "ICorDebugThread.GetProcess");
      return process;
    }

    public static ICorDebugAppDomain GetAppDomain(this ICorDebugThread thread)
    {
      Native.Check(thread.GetAppDomain(out var appDomain), "ICorDebugThread.GetAppDomain");
      return appDomain;
    }

    public static ICorDebugFrame GetActiveFrame(this ICorDebugThread thread)
    {
      Native.Check(thread.GetActiveFrame(out var frame), "ICorDebugThread.GetActiveFrame");
      return frame;
    }

    public static ICorDebugFrame TryGetActiveFrame(this ICorDebugThread thread)
    {
      return thread.GetActiveFrame(out var frame) < 0 ? null : frame;
    }

    public static ICorDebugStepper CreateStepper(this ICorDebugThread thread)
    {
      Native.Check(thread.CreateStepper(out var stepper), "ICorDebugThread.CreateStepper");
      return stepper;
    }

    public static ICorDebugEval CreateEval(this ICorDebugThread thread)
    {
      Native.Check(thread.CreateEval(out var eval), "ICorDebugThread.CreateEval");
      return eval;
    }

    public static bool IsWorkerThread(this ICorDebugThread thread)
    {
      Native.Check(thread.GetUserState(out var state), "ICorDebugThread.GetUserState");
      return (state & CorDebugUserState.USER_THREADPOOL) != 0;
    }

    /// <summary>The notification object of a custom debugger notification, from ICorDebugThread4.</summary>
    public static ICorDebugValue GetCurrentCustomDebuggerNotification(this ICorDebugThread thread)
    {
      Native.Check(thread.QIStrong<ICorDebugThread4>().GetCurrentCustomDebuggerNotification(out var value), "ICorDebugThread4.GetCurrentCustomDebuggerNotification");
      return value;
    }

    public static (int hr, IEnumerable<ICorDebugChain> chains) GetChainsSafe(this ICorDebugThread thread)
    {
      var hr = thread.EnumerateChains(out var chains);
      if (hr < 0) return (hr, new ICorDebugChain[0]);
      hr = chains.GetCount(out var count);
      if (hr < 0) return (hr, new ICorDebugChain[0]);
      var result = new ICorDebugChain[count];
      hr = count == 0 ? 0 : chains.Next(count, result, out _);
      return (hr, result);
    }

    public static (int hr, IEnumerable<ICorDebugFrame> frames) GetFramesSafe(this ICorDebugChain chain)
    {
      var hr = chain.EnumerateFrames(out var frames);
      if (hr < 0) return (hr, new ICorDebugFrame[0]);
      hr = frames.GetCount(out var count);
      if (hr < 0) return (hr, new ICorDebugFrame[0]);
      var result = new ICorDebugFrame[count];
      hr = count == 0 ? 0 : frames.Next(count, result, out _);
      return (hr, result);
    }
  }

  public static class ICorDebugStepperEx
  {
    public static void Step(this ICorDebugStepper stepper, bool stepIn)
    {
      Native.Check(stepper.Step(stepIn ? 1 : 0), "ICorDebugStepper.Step");
    }

    public static void StepRange(this ICorDebugStepper stepper, bool stepIn, COR_DEBUG_STEP_RANGE[] ranges)
    {
      Native.Check(stepper.StepRange(stepIn ? 1 : 0, ranges, (uint) ranges.Length), "ICorDebugStepper.StepRange");
    }

    public static void StepOut_(this ICorDebugStepper stepper)
    {
      Native.Check(stepper.StepOut(), "ICorDebugStepper.StepOut");
    }

    public static void DeactivateIfNeeded(this ICorDebugStepper stepper)
    {
      Native.Check(stepper.IsActive(out var active), "ICorDebugStepper.IsActive");
      if (active)
        Native.Check(stepper.Deactivate(), "ICorDebugStepper.Deactivate");
    }
  }

  public static class ICorDebugEvalEx
  {
    public static ICorDebugThread GetThread(this ICorDebugEval eval)
    {
      Native.Check(eval.GetThread(out var thread), "ICorDebugEval.GetThread");
      return thread;
    }
  }
}
