/*
 * Hooks the shared async frame values provider into the soft debugger session. The base class does
 * the value work, and this class only builds a SoftEvaluationContext from the stored session, the
 * frame and the options the caller passes.
 */
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Soft.Breakpoints;

namespace Mono.Debugging.Soft.CallStacks.Async
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftAsyncFrameValuesProvider : AsyncFrameValuesProvider<StackFrame, SoftEvaluationContext, TypeMirror, Value>
	{
		private readonly SoftDebuggerSession mySession;

		public SoftAsyncFrameValuesProvider(SoftDebuggerSession session, ILogger logger) : base(logger)
		{
			mySession = session;
		}

		/// <summary>
		/// A new context is created on each call and nothing is cached here.
		/// </summary>
		protected override SoftEvaluationContext CreateEvaluationContext(IStackFrame<StackFrame> frame, IEvaluationOptions options)
		{
			return new SoftEvaluationContext(mySession, frame, options);
		}
	}
}
