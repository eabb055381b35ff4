/*
 * Captures where a thread stands when a step starts: its active frame, that frame's function and
 * module, the method token, the symbol method, the current IL offset and the sequence-point range
 * around it. The internal constructor reads all of this from the thread through the debugging API
 * and the session's symbol reader. The public constructor takes values already gathered.
 * CreateStepContext is the factory for the reading path.
 */
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client.Steppers;
using Mono.Debugging.Win32.Utils;
using JetBrains.UI.Interop;

namespace Mono.Debugging.Win32.Steppers.Impl
{
  public class CorStepContext : StepContext<ICorDebugThread>
  {
    [NotNull] public readonly ICorDebugStepper Stepper;
    [NotNull] public readonly ICorDebugProcess Process;
    [CanBeNull] public readonly ICorDebugFrame Frame;
    [CanBeNull] public readonly ICorDebugFunction Function;
    [CanBeNull] public readonly ICorDebugModule Module;
    [CanBeNull] public readonly MethodSpecification MethodInfo;
    [CanBeNull] public readonly IManagedSymbolMethod Method;
    public readonly uint MethodToken;
    public readonly uint CurrentILOffset;
    /// <summary>
    /// The IL range of the sequence point holding CurrentILOffset; null without symbols.
    /// </summary>
    public readonly COR_DEBUG_STEP_RANGE? CurrentSequencePoint;

    internal CorStepContext(CorDebuggerSession session, [NotNull] ICorDebugThread thread, [NotNull] ICorDebugStepper stepper)
      : base(thread)
    {
      Stepper = stepper;

      // Each value below is derived from the one before, so a thread with no active frame gets a
      // null function, module, method info and symbol method, and a MethodToken of 0.
      Frame = thread.GetActiveFrame();
      Process = thread.GetProcess();
      Function = Frame?.GetFunction();
      Module = Function?.GetModule();
      MethodInfo = Function == null ? null : CorMetadataUtil.GetMethodInfo(Function, session);
      MethodToken = Function?.GetToken() ?? 0;
      // A module whose symbol reader is null leaves Method null.
      Method = Module == null ? null : session.GetReaderForModule(Module)?.GetMethod(MethodToken);
      
      uint offset = 0;
      // Only an IL frame reports an instruction pointer. For any other frame the offset stays 0,
      // and the sequence point is looked up at offset 0.
      if (Frame.QI<ICorDebugILFrame>() is { } activeframeIl)
        activeframeIl.GetIP(out offset, out _).AssertSucceeded("activeframeIl.GetIP (&offset, null)");
      CurrentILOffset = offset;
      CurrentSequencePoint = StepperUtils.GetCurrentSequencePoint(Method, offset);
    }

    /// <summary>
    /// Takes the values already gathered for the thread, such as those of a completed step.
    /// </summary>
    public CorStepContext(CorDebuggerSession session, [NotNull] ICorDebugThread thread, [NotNull] ICorDebugStepper stepper,
      [NotNull] ICorDebugProcess process, [CanBeNull] ICorDebugFrame frame, [CanBeNull] ICorDebugFunction function,
      [CanBeNull] ICorDebugModule module, [CanBeNull] IManagedSymbolMethod method, uint methodToken, uint currentIlOffset,
      COR_DEBUG_STEP_RANGE? currentSequencePoint) : base(thread)
    {
      Stepper = stepper;
      Process = process;
      Frame = frame;
      Function = function;
      Module = module;
      // MethodInfo is not passed in. It is rebuilt from the function, the same way the reading
      // constructor builds it.
      MethodInfo = function == null ? null : CorMetadataUtil.GetMethodInfo(function, session);
      Method = method;
      MethodToken = methodToken;
      CurrentILOffset = currentIlOffset;
      CurrentSequencePoint = currentSequencePoint;
    }

    public override long GetThreadId() => Thread.GetThreadId();

    public static CorStepContext CreateStepContext(CorDebuggerSession session, [NotNull] ICorDebugThread thread, [NotNull] ICorDebugStepper stepper)
    {
      return new CorStepContext(session, thread, stepper);
    }
  }
}
