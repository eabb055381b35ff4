/*
 * Registers the generic smart-step-into handler for the soft debugger type, bound to ThreadMirror
 * threads, SoftAfterStepState and SoftStepContext; it adds no behavior of its own.
 */
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Steppers;

namespace Mono.Debugging.Soft.Steppers
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftSmartStepIntoHandler : SmartStepIntoHandler<ThreadMirror, SoftAfterStepState, SoftStepContext>
  {
    public SoftSmartStepIntoHandler(SoftDebuggerSession session, ILogger logger) : base(session, logger)
    {
    }
  }
}
