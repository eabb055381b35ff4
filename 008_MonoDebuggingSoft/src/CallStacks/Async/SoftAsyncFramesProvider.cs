/*
 * Adapts the shared async frames provider to the soft debugger by building evaluation contexts
 * from the stored session. Unlike the values providers, the context takes the session's current
 * EvaluationOptions rather than options passed in by a caller.
 */
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Soft.Breakpoints;

namespace Mono.Debugging.Soft.CallStacks.Async
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftAsyncFramesProvider : AsyncFramesProviderBase<StackFrame, SoftEvaluationContext, TypeMirror, Value>
	{
		private readonly SoftDebuggerSession mySession;

		public SoftAsyncFramesProvider(ILogger logger, SoftDebuggerSession session) : base(logger)
		{
			mySession = session;
		}

		protected override SoftEvaluationContext CreateEvaluationContext(IStackFrame<StackFrame> frame)
		{
			return new SoftEvaluationContext(mySession, frame, mySession.EvaluationOptions);
		}

		/// <summary>
		/// Every frame, whatever its method, is reported as not being a MoveNext method.
		/// </summary>
		protected override bool IsFrameMoveNextMethod(Backend.CallStacks.StackFrame<StackFrame> frame)
		{
			return false;
		}
	}
}
