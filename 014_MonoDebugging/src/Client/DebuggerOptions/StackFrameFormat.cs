/*
 * Holds read-only flags choosing which parts of a stack frame are shown, set from defaults or
 * copied from another instance.
 */
namespace Mono.Debugging.Client.DebuggerOptions
{
	public class StackFrameFormat
	{
		public bool Line { get; }
		public bool Module { get; }
		public bool ParameterNames { get; }
		public bool ParameterTypes { get; }
		public bool ParameterValues { get; }
		public bool? ExternalCode { get; }

		/// <summary>
		/// Defaults leave ParameterValues false and ExternalCode null.
		/// </summary>
		public StackFrameFormat ()
		{
			Line = true;
			Module = false;
			ParameterNames = true;
			ParameterTypes = true;
		}

		/// <summary>
		/// Every property is copied, so the defaults set by this() are all overwritten.
		/// </summary>
		public StackFrameFormat (StackFrameFormat copy) : this ()
		{
			Line = copy.Line;
			Module = copy.Module;
			ParameterNames = copy.ParameterNames;
			ParameterTypes = copy.ParameterTypes;
			ParameterValues = copy.ParameterValues;
			ExternalCode = copy.ExternalCode;
		}
	}
}
