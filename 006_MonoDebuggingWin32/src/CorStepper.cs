/*
 * Implements stepping for CorDebug threads by arming an ICorDebugStepper and then resuming every
 * thread of the process. Each thread keeps one cached regular stepper, reused across steps, and a
 * separate temporary stepper. Step and StepOut wrap the regular stepper in a step context, and the
 * base Stepper calls back into DoStepInto, DoStepOver or DoStepOut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.Steppers;
using Mono.Debugging.Win32.Steppers.Impl;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorStepper : Stepper<ICorDebugThread, CorAfterStepState, CorStepContext>
  {
    public CorDebuggerSession Session { get; }

    private readonly Dictionary<ICorDebugThread, ICorDebugStepper> mySteppers = new Dictionary<ICorDebugThread, ICorDebugStepper>();
    private readonly Dictionary<ICorDebugThread, ICorDebugStepper> myTempSteppers = new Dictionary<ICorDebugThread, ICorDebugStepper>();

    public CorStepper(CorDebuggerSession session, ILogger logger) 
      : base(logger, session, EqualityComparer<ICorDebugThread>.Default)
    {
      this.Session = session;
    }

    /// <summary>
    /// The stepper is created once per thread and cached, with STOP_NONE so it does not stop in
    /// unmapped code. The JMC flag is reapplied on every call, and only when the stepper supports
    /// ICorDebugStepper2.
    /// </summary>
    private ICorDebugStepper GetStepper(ICorDebugThread thread, bool isJmc)
    {
      if (!mySteppers.TryGetValue(thread, out var stepper))
      {
        stepper = thread.CreateStepper();
        stepper.SetUnmappedStopMask(CorDebugUnmappedStop.STOP_NONE).AssertSucceeded("stepper.SetUnmappedStopMask (CorDebugUnmappedStop.STOP_NONE)");
        mySteppers[thread] = stepper;
      }

      if (stepper.QI<ICorDebugStepper2>() is { } stepper2)
        stepper2.SetJMC(isJmc);

      return stepper;
    }
    
    /// <summary>
    /// Kept in a separate map from the regular stepper for the same thread; it gets the same
    /// unmapped-stop mask but no JMC setting.
    /// </summary>
    internal ICorDebugStepper GetTempStepper(ICorDebugThread thread)
    {
      if (myTempSteppers.TryGetValue(thread, out var stepper))
        return stepper;

      stepper = thread.CreateStepper();
      stepper.SetUnmappedStopMask(CorDebugUnmappedStop.STOP_NONE).AssertSucceeded("stepper.SetUnmappedStopMask (CorDebugUnmappedStop.STOP_NONE)");
      myTempSteppers[thread] = stepper;
      return stepper;
    }

    protected override void DoStepInto(CorStepContext stepContext)
    {
      DoStep(stepContext.Thread, stepContext.Stepper, true);
    }

    protected override void DoStepOver(CorStepContext stepContext)
    {
      DoStep(stepContext.Thread, stepContext.Stepper, false);
    }

    protected override void DoStepOut(CorStepContext stepContext)
    {
      stepContext.Stepper.StepOut_();
      stepContext.Process.ContinueAllThreadsWithTimeStamp(Session);
    }

    /// <summary>
    /// One range covering every IL offset, stepped with step-in enabled, keeps the stepper running
    /// until execution leaves the current method's code.
    /// </summary>
    protected override void TryLeaveIgnoredFrame(CorStepContext stepContext)
    {
      var stepRanges = new COR_DEBUG_STEP_RANGE[] { new COR_DEBUG_STEP_RANGE { startOffset = 0, endOffset = uint.MaxValue } };
      stepContext.Stepper.StepRange(true, stepRanges);
    }

    /// <summary>
    /// The step is requested before all threads resume, so the stepper is armed when execution
    /// continues.
    /// </summary>
    private void DoStep(ICorDebugThread thread, ICorDebugStepper stepper, bool isInto)
    {
      var process = thread.GetProcess();
      stepper.Step(isInto);
      process.ContinueAllThreadsWithTimeStamp(Session);
    }

    private void StepOut(ICorDebugThread thread)
    {
      // Just-my-code is on exactly when external source debugging is off.
      var stepContext = CorStepContext.CreateStepContext(Session, thread, GetStepper(thread, !Session.Options.EnableExternalSourceDebug));
      StepOut(stepContext);
    }

    private void Step(ICorDebugThread thread, bool isInto)
    {
      var stepContext = CorStepContext.CreateStepContext(Session, thread, GetStepper(thread, !Session.Options.EnableExternalSourceDebug));

      if (isInto)
        StepInto(stepContext);
      else
        StepOver(stepContext);
    }

    /// <summary>
    /// A thread holding either a regular or a temporary stepper counts as active.
    /// </summary>
    protected override ICorDebugThread[] GetActiveThreads()
    {
      return mySteppers.Keys.Union(myTempSteppers.Keys).ToArray();
    }

    /// <summary>
    /// Only the regular stepper is deactivated and removed; a temporary stepper for the thread
    /// stays in its map.
    /// </summary>
    protected override void OnDeactivateThread(ICorDebugThread thread)
    {
      if (!mySteppers.TryGetValue(thread, out var stepper))
        return;

      stepper.DeactivateIfNeeded();
      mySteppers.Remove(thread);
    }

    public void StepOutActiveThread()
    {
      if (ActiveThread == null)
        throw new InvalidOperationException("Active thread was not set");
        
      StepOut(ActiveThread);
    }
    
    public void StepActiveThread(bool isInto)
    {
      if (ActiveThread == null)
        throw new InvalidOperationException("Active thread was not set");

      Step(ActiveThread, isInto);
    }
  }
}
