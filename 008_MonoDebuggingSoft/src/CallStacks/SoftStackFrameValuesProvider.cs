/*
 * Adapts the shared generic frame values provider to the soft debugger, using a
 * SoftEvaluationContext built from the session, the frame and the options. It narrows
 * applicability, so a frame the base accepts is still rejected when it is a native transition.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Soft.Breakpoints;
using JetBrains.Util;

namespace Mono.Debugging.Soft.CallStacks
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftStackFrameValuesProvider : GenericFrameValuesProvider<StackFrame, SoftEvaluationContext, TypeMirror, Value>
	{
		private readonly SoftDebuggerSession mySession;

		public SoftStackFrameValuesProvider(SoftDebuggerSession session, ILogger logger) : base(logger)
		{
			mySession = session;
		}

		protected override SoftEvaluationContext CreateEvaluationContext(IStackFrame<StackFrame> frame, IEvaluationOptions options)
		{
			return new SoftEvaluationContext(mySession, frame, options);
		}

		public override bool IsApplicable(IStackFrame<StackFrame> frame)
		{
			return base.IsApplicable(frame) && !frame.Frame.IsNativeTransition;
		}
	}
}
