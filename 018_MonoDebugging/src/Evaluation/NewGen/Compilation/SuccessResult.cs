/*
 * Represents a compile outcome as one of two ICompilationResult shapes: an error message, or the
 * generated assembly bytes with the type and method to run.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
	public class FailedResult : ICompilationResult
	{
		public string ErrorMessage { get; }

		public FailedResult(string errorMessage)
		{
			ErrorMessage = errorMessage;
		}
	}

	public class SuccessResult : ICompilationResult
	{
		public byte[] Assembly { get; }
		public string MethodName { get; }
		public string TypeName { get; }
		/// <summary>
		/// May be null; the evaluator applies format specifiers to the evaluation context only when
		/// a collection is present.
		/// </summary>
		public IReadOnlyCollection<string> FormatSpecifiers { get; }

		public SuccessResult(byte[] assembly, string methodName, string typeName, IReadOnlyCollection<string> formatSpecifiers)
		{
			Assembly = assembly;
			MethodName = methodName;
			TypeName = typeName;
			FormatSpecifiers = formatSpecifiers;
		}
	}
}
