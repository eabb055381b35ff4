/*
 * Supplies values for async frames by building a CorEvaluationContext on the given frame for this
 * session, while the base AsyncFrameValuesProvider drives the rest of the value lookup.
 */
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Client.DebuggerOptions;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;

namespace Mono.Debugging.Win32.CallStacks.Async
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorAsyncFrameValuesProvider : AsyncFrameValuesProvider<ICorDebugFrame, CorEvaluationContext, ICorDebugType, ICorValue>
  {
    /// <summary>
    /// The session is captured at construction and used for every context this provider creates.
    /// </summary>
    private readonly CorDebuggerSession mySession;
    
    public CorAsyncFrameValuesProvider(CorDebuggerSession session, ILogger logger) : base(logger)
    {
      mySession = session;
    }

    protected override CorEvaluationContext CreateEvaluationContext(IStackFrame<ICorDebugFrame> frame,
                                                                    IEvaluationOptions options)
    {
      var asyncFrame = GetAsyncFrame(frame).Item1;
      // The context is built with the options passed in, not the session's stored evaluation
      // options.
      return new CorEvaluationContext(mySession, frame, options, true);
    }
  }
}
