/*
 * Creates evaluation contexts for native frames, placing each context on the frame's caller when
 * it has one and otherwise on the frame itself.
 */
#nullable enable

using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;

namespace Mono.Debugging.Win32.CallStacks
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorNativeFrameValuesProvider : NativeFrameValuesProvider<ICorDebugFrame, CorEvaluationContext, ICorDebugType, ICorValue> 
  {
    private readonly CorDebuggerSession mySession;

    public CorNativeFrameValuesProvider(CorDebuggerSession session, ILogger logger) : base(logger)
    {
      mySession = session;
    }
    
    protected override CorEvaluationContext CreateEvaluationContext(IStackFrame<ICorDebugFrame> frame,
                                                                    IEvaluationOptions options)
    {
      // A native frame with no caller falls back to itself, so the context always gets a frame.
      var frameForCtx = frame.CallerFrame ?? frame;
      return new CorEvaluationContext(mySession, frameForCtx, options, true);
    }
  }
}
