/*
 * Takes a snapshot of where a thread stands right after a CorDebug stepper completes, so the
 * shared stepping logic can decide what to do next. The constructor stores the stepper and step
 * reason. It then fills in the process, frame, function, module, symbol method, metadata method,
 * token, IL offset and enclosing sequence-point range with one call to
 * StepperUtils.GetStepProperties. All of these are readonly and fixed once the object is built.
 * The overrides answer questions from that snapshot or forward them to the session and process,
 * and CreateStepContext passes the captured values on to a CorStepContext.
 */
using System.Collections.Generic;
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Client.Steppers;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.CorAppDomainsInfo;
using Mono.Debugging.Win32.CorDebugThreadTools;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.Steppers.Impl
{
  public class CorAfterStepState : AfterStepState<ICorDebugThread, CorStepContext>
  {
    [NotNull]
    public readonly ICorDebugStepper Stepper;

    public readonly CorDebugStepReason StepReason;

    [NotNull]
    public readonly ICorDebugProcess Process;

    [CanBeNull]
    public readonly ICorDebugFrame Frame;

    [CanBeNull]
    public readonly ICorDebugFunction Function;

    [CanBeNull]
    public readonly ICorDebugModule Module;

    [CanBeNull]
    public readonly MethodSpecification MethodInfo;

    [CanBeNull]
    public readonly IManagedSymbolMethod Method;

    /// <summary>
    /// Zero when the thread had no active function at capture time.
    /// </summary>
    public readonly uint MethodToken;

    /// <summary>
    /// Stays zero when the active frame is not an IL frame.
    /// </summary>
    public readonly uint CurrentIlOffset;

    /// <summary>
    /// Null when no symbol method was found; otherwise the sequence-point range around
    /// CurrentIlOffset.
    /// </summary>
    public readonly COR_DEBUG_STEP_RANGE? CurrentSequencePoint;

    private static readonly ILogger ourLogger = JetBrains.Util.Logger.GetLogger<CorAfterStepState>();

    [NotNull] private readonly CorDebuggerSession mySession;

    [NotNull] private readonly ICorDebugThread myThread;

    public static CorAfterStepState CreateState(
      [NotNull]
      CorDebuggerSession session,
      [NotNull]
      ICorDebugThread thread,
      [NotNull]
      ICorDebugStepper stepper,
      CorDebugStepReason stepReason)
    {
      return new CorAfterStepState(session, thread, stepper, stepReason);
    }

    /// <summary>
    /// The base receives the session's thread wrapper for this raw thread. The tuple returned by
    /// GetStepProperties is deconstructed into fields by position, so its element order must match
    /// the field order in the assignment below.
    /// </summary>
    internal CorAfterStepState(
      [NotNull]
      CorDebuggerSession session,
      [NotNull]
      ICorDebugThread thread,
      [NotNull]
      ICorDebugStepper stepper,
      CorDebugStepReason stepReason) : base(session.ThreadsManager.GetThread(thread))
    {
      StepReason = stepReason;
      mySession = session;
      myThread = thread;
      Stepper = stepper;

      (Process, Frame, Function, Module, 
              Method, MethodInfo, MethodToken, CurrentIlOffset, 
              CurrentSequencePoint) =
        StepperUtils.GetStepProperties(mySession, thread);
    }

    public override bool HasQueuedCallbacks(ICorDebugThread thread)
    {
      return Process.HasQueuedCallbacks(thread);
    }

    public override void ContinueAllThreads()
    {
      Process.ContinueAllThreadsWithTimeStamp(mySession, null, false);
    }

    public override bool IsValid()
    {
      // Function, Module and the other derived values are only meaningful when a frame was
      // captured, so a null frame marks the whole state unusable.
      return Frame != null;
    }

    public override bool ContinueOnStepIn()
    {
      return mySession.ContinueOnStepIn(MethodInfo);
    }

    public override bool ShouldStepThrough()
    {
      // A null MethodInfo, meaning there was no function or no metadata, never requests a
      // step-through.
      return MethodInfo != null && MethodInfo.ShouldStepThrough();
    }

    public override long GetThreadId()
    {
      return myThread.GetThreadId();
    }

    public override IEnumerable<CallStackElementShortInfo> EnumerateCallStackElements()
    {
      // The walker kind follows the session's debug kind.
      var walker = mySession.StackWalkerFactory.CreateStackWalker(mySession.Options.DebugKind.ToWalkerType());

      // A frame yields null, and is dropped, if it is not an IL frame, has no function, or belongs
      // to a module without metadata.
      return walker.Walk(myThread).SelectNotNull(frame =>
      {
        try
        {
          var frameIl = frame.QI<ICorDebugILFrame>();
          if (frameIl == null) return null;

          var function = frame.GetFunctionSafe();
          if (function == null) return null;

          // Item1 of the IP-and-mapping result is the IL offset used as the element's position.
          var ip = frameIl.GetIPAndMappingResult().Item1;
          var methodToken = function.GetToken();
          var moduleInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(function.GetModule());
          var methodMetadata = moduleInfo.Metadata?.MetadataAssembly?.Internals;
          if (methodMetadata == null)
            return null;

          var getMethodInfo = methodMetadata.GetMethodFromToken(new MetadataToken(methodToken));

          return new CallStackElementShortInfo(methodToken, ip, getMethodInfo?.Method?.Name);
        }
        catch (System.Exception e)
        {
          // A failure on one frame is logged and only that frame is skipped, so one bad frame does
          // not end the enumeration.
          ourLogger.Error(e, "Failed to process stack frame");
          return null;
        }
      });
    }

    public override bool IsStepOut()
    {
      // Only STEP_RETURN counts as a step out; every other reason reports false.
      return StepReason == CorDebugStepReason.STEP_RETURN;
    }

    public override bool IsStepIn()
    {
      return StepReason == CorDebugStepReason.STEP_CALL;
    }

    public override CorStepContext CreateStepContext()
    {
      // The raw thread comes from the base wrapper, and MethodInfo is not passed on.
      return new CorStepContext(mySession, Thread.Thread, Stepper, Process, 
                                Frame, Function, Module, Method, 
                                MethodToken, CurrentIlOffset, CurrentSequencePoint);
    }

    public override string ToString()
    {
      // The doubled braces emit literal braces around the Method text.
      return
        $"Thread Id: {Thread.Id}, Reason: {StepReason}, Method Specification: {MethodInfo}, Current IL Offset: {CurrentIlOffset}, Method: {{{Method}}}";
    }
  }
}
