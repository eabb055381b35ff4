/*
 * Claims async stack frames for the soft debugger but supplies no properties for them.
 * IsApplicable accepts only AsyncStackFrame instances, and GetFrameProperties returns null for
 * every frame, whatever the options.
 */
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks.Async;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Soft.Breakpoints;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft.CallStacks.Async
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftAsyncFramePropertiesProvider : IStackFramePropertiesProvider<StackFrame>
	{
		public bool IsApplicable(IStackFrame<StackFrame> frame)
		{
			return frame is AsyncStackFrame<StackFrame>;
		}

		public IStackFrameProperties GetFrameProperties(IStackFrame<StackFrame> frame, FramePropertiesCalculationOptions options)
		{
			return null;
		}
	}
}
