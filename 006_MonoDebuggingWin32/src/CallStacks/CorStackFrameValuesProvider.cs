/*
 * Generic values provider for ordinary frames. It is limited to frames that expose
 * ICorDebugILFrame and creates every evaluation context on the frame itself, using the session
 * from the primary constructor.
 */
#nullable enable

using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Util;

namespace Mono.Debugging.Win32.CallStacks
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorStackFrameValuesProvider(CorDebuggerSession session, ILogger logger)
    : GenericFrameValuesProvider<ICorDebugFrame, CorEvaluationContext, ICorDebugType, ICorValue>(logger)
  {
    private readonly CorDebuggerSession mySession = session;

    protected override CorEvaluationContext CreateEvaluationContext(IStackFrame<ICorDebugFrame> frame,
      IEvaluationOptions options)
    {
      return new CorEvaluationContext(mySession, frame, options, true);
    }

    public override bool IsApplicable(IStackFrame<ICorDebugFrame> frame)
    {
      // Native and internal frames fail this interface query and are rejected even when the base
      // check accepts them.
      return base.IsApplicable(frame) && frame.Frame.QI<ICorDebugILFrame>() != null;
    }
  }
}
