/*
 * Snapshots, when a step starts, the thread, stepper and process and the active frame's function,
 * module, metadata, symbols, token and IL offset, so steppers and listeners read the same values.
 * Frame-derived fields chain: when there is no active frame they are all null, the token is 0 and
 * the offset is 0.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client.ManagedSymbols;
using static JetBrains.UI.Interop.HResultsEx;

namespace Mono.Debugging.Win32.Steppers.Impl
{
  public class StepContext
  {
    [NotNull] public readonly ICorDebugThread Thread;
    [NotNull] public readonly ICorDebugStepper Stepper;
    [NotNull] public readonly ICorDebugProcess Process;
    [CanBeNull] public readonly ICorDebugFrame Frame;
    [CanBeNull] public readonly ICorDebugFunction Function;
    [CanBeNull] public readonly ICorDebugModule Module;
    [CanBeNull] public readonly MethodSpecification MethodInfo;
    [CanBeNull] public readonly IManagedSymbolMethod Method;
    public readonly uint MethodToken;
    public readonly uint CurrentILOffset;

    internal unsafe StepContext(CorDebuggerSession session, [NotNull] ICorDebugThread thread, [NotNull] ICorDebugStepper stepper)
    {
      Thread = thread;
      Stepper = stepper;

      Frame = thread.GetActiveFrame();
      Process = thread.GetProcess();
      Function = Frame?.GetFunction();
      Module = Function?.GetModule();
      MethodInfo = Function == null ? null : CorMetadataUtil.GetMethodInfo(Function, session);
      // Without a function the token is 0 and Method becomes whatever the symbol reader returns
      // for token 0.
      MethodToken = (uint) (Function?.GetToken() ?? 0);
      Method = Module == null ? null : session.GetReaderForModule(Module)?.GetMethod(MethodToken);
      
      uint offset = 0;
      // Only IL frames have an IL offset; native or internal frames leave CurrentILOffset at 0.
      if (Frame is ICorDebugILFrame activeframeIl)
        AssertSucceeded(activeframeIl.GetIP(&offset, null), "activeframeIl.GetIP (&offset, null)");
      CurrentILOffset = offset;
    }
  }
}
