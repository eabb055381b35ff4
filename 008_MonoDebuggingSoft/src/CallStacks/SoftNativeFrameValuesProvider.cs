/*
 * Connects the shared native frame values provider to the soft debugger. It supplies a
 * SoftEvaluationContext built from the stored session, the frame and the caller's options, and all
 * other work stays in the base class.
 */
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Soft.Breakpoints;
using Mono.Debugger.Soft;
using JetBrains.Util;

namespace Mono.Debugging.Soft.CallStacks
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftNativeFrameValuesProvider : NativeFrameValuesProvider<StackFrame, SoftEvaluationContext, TypeMirror, Value>
	{
		private readonly SoftDebuggerSession mySession;

		public SoftNativeFrameValuesProvider(SoftDebuggerSession session, ILogger logger) : base(logger)
		{
			mySession = session;
		}

		protected override SoftEvaluationContext CreateEvaluationContext(IStackFrame<StackFrame> frame, IEvaluationOptions options)
		{
			return new SoftEvaluationContext(mySession, frame, options);
		}
	}
}
