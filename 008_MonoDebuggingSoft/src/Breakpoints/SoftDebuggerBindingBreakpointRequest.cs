/*
 * Describes a breakpoint bound to one IL offset in one method, identified by numeric method and
 * module ids. The lifetime, event request and session are held by the shared binding-request base.
 * Equality compares the offset and the method id, and a module matches on its id alone.
 */
using JetBrains.Lifetimes;
using Mono.Debugger.Soft;
using Mono.Debugging.Client.Breakpoints;
using JetBrains.Annotations;

namespace Mono.Debugging.Soft.Breakpoints
{
	public class SoftDebuggerBindingBreakpointRequest : SoftDebuggerBindingRequestBase
	{
		public int Offset;
		public long MethodId;
		public long ModuleId;

		public override bool IsInternalBreakevent { get; }

		public SoftDebuggerBindingBreakpointRequest(Lifetime lifetime, [NotNull] EventRequest request, int offset,
			long methodId, long moduleId, [NotNull] SoftDebuggerSession session, bool isInternalBreakpoint)
			: base(lifetime, request, session)
		{
			Offset = offset;
			MethodId = methodId;
			ModuleId = moduleId;
			IsInternalBreakevent = isInternalBreakpoint;
		}

		/// <summary>
		/// ModuleId and the internal flag are not compared, so two requests at the same offset of
		/// the same method are equal.
		/// </summary>
		public override bool Equals(IBindingBreakEvent<ModuleMirror> bindingBreakEvent)
		{
			var bpBreakEvent = bindingBreakEvent as SoftDebuggerBindingBreakpointRequest;
			return
				bpBreakEvent != null &&
				Offset == bpBreakEvent.Offset &&
				MethodId == bpBreakEvent.MethodId;
		}

		public override bool ModuleEquals(ModuleMirror module)
		{
			return ModuleId == module.Id;
		}
	}
}
