/*
 * Plugs the debugger's frame objects into the base async frames logic. It tells the base which
 * frames run a state-machine MoveNext method and creates evaluation contexts using the session's
 * current evaluation options.
 */
#nullable enable

using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Win32.Utils;
using JetBrains.Util;

namespace Mono.Debugging.Win32.CallStacks.Async
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorAsyncFramesProvider : AsyncFramesProviderBase<ICorDebugFrame, CorEvaluationContext, ICorDebugType, ICorValue>
  {
    /// <summary>
    /// This cast holds only when the component is created for a CorDebuggerSession.
    /// </summary>
    public new CorDebuggerSession Session => (CorDebuggerSession)base.Session;

    public CorAsyncFramesProvider(ILogger logger) : base(logger)
    {
    }

    protected override bool IsFrameMoveNextMethod(StackFrame<ICorDebugFrame> frame)
    {
      // A frame with no function yields null here and is never treated as MoveNext.
      var function = ICorDebugFrameEx.GetFunctionSafe(frame.Frame);
      return function != null && CorDebugUtil.IsStateMachineMoveNextMethod(function, Session);
    }

    protected override CorEvaluationContext CreateEvaluationContext(IStackFrame<ICorDebugFrame> frame)
    {
      return new CorEvaluationContext(Session, frame, Session.EvaluationOptions, true);
    }
  }
}
