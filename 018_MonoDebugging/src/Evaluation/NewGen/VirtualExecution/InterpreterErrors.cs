/*
 * Defines the interpreter's exception hierarchy and factory methods for it. Every class derives
 * from InterpreterException, and the subtype decides how ILEvaluator reports it.
 * ExpectedInterpreterException wraps an exception treated as thrown by the evaluated code,
 * InternalInterpreterException marks a debugger fault, and the rest surface their message as-is.
 * The factories return an exception rather than throwing it, so callers write "throw
 * InterpreterErrors.X(...)"; MustUseReturnValue marks those that expect the result to be used.
 */
using System;
using System.Security;
using JetBrains.Annotations;
using JetBrains.Metadata.IL;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
	public class InterpreterException : Exception
	{
		public InterpreterException()
		{
		}

		public InterpreterException(string message)
			: base(message)
		{
		}
	}

	public class InvalidDebuggeeStateException : InterpreterException
	{
		public InvalidDebuggeeStateException(string message)
			: base(message)
		{
		}
	}

	public class InternalInterpreterException : InterpreterException
	{
		public InternalInterpreterException(string message)
			: base(message)
		{
		}
	}

	public class NotSupportedYetException : InterpreterException
	{
		public NotSupportedYetException(string message)
			: base(message)
		{
		}
	}

	public class ExpectedInterpreterException : InterpreterException
	{
		/// <summary>
		/// The wrapper's own message is left at the default, so ILEvaluator reports RealException's
		/// type and message instead.
		/// </summary>
		public Exception RealException { get; }

		public ExpectedInterpreterException(Exception realException)
		{
			RealException = realException;
		}
	}

	public static class InterpreterErrors
	{
		[MustUseReturnValue]
		public static Exception NotImplemented(string message)
		{
			return new NotSupportedYetException(message);
		}

		[MustUseReturnValue]
		internal static Exception NotImplemented(Instruction instruction)
		{
			// Uses the instruction's opcode value in the text, routed through the string overload
			// so it also yields a NotSupportedYetException.
			return NotImplemented($"'{instruction.Code.Value}' instruction is not implemented yet");
		}

		[MustUseReturnValue]
		public static Exception ExpectedException(Exception exception)
		{
			return new ExpectedInterpreterException(exception);
		}

		[MustUseReturnValue]
		public static Exception InternalError(string message)
		{
			return new InternalInterpreterException(message);
		}

		[MustUseReturnValue]
		public static Exception VerificationError(string message)
		{
			// Wrapped as expected so that failed IL checks surface as a VerificationException from
			// the evaluated code.
			return new ExpectedInterpreterException(new VerificationException(message));
		}

		[MustUseReturnValue]
		public static Exception InvalidStateError(string message)
		{
			return new InvalidDebuggeeStateException(message);
		}

		[MustUseReturnValue]
		public static Exception UnsupportedRuntimeError_SizeOf()
		{
			return UnsupportedRuntimeError("'SizeOf' instruction is not supported in this version of the runtime");
		}

		[MustUseReturnValue]
		public static Exception UnsupportedRuntimeError(string message = "This operation is not supported in this version of the runtime")
		{
			return new InvalidDebuggeeStateException(message);
		}

		[MustUseReturnValue]
		public static Exception LocalVariableAccessError(int index)
		{
			return InvalidStateError($"Local variable on slot {index} is not available");
		}

		public static Exception ArgumentAccessError(int index)
		{
			return InvalidStateError($"Argument on index {index} is not available");
		}

		public static Exception MemoryReadError(long address)
		{
			// The x8 format pads the address to at least eight hex digits, so 4096 prints as
			// 0x00001000; longer addresses print in full.
			return InvalidStateError($"Failed to read memory at address 0x{address:x8}");
		}
	}
}
