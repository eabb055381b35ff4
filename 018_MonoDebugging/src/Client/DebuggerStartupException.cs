/*
 * Startup failure exception that records whether elevated rights are required; the inner-exception
 * overload reuses inner.Message, so inner must not be null.
 */
using System;

namespace Mono.Debugging.Client
{
	public class DebuggerStartupException : DebuggerException
	{
		public bool ElevationRequired { get; }

		public DebuggerStartupException (string message, bool elevationRequired = false) : base (message)
		{
			ElevationRequired = elevationRequired;
		}

		public DebuggerStartupException (Exception inner, bool elevationRequired = false) : this (inner.Message, inner,
			elevationRequired)
		{
		}

		public DebuggerStartupException (string message, Exception inner, bool elevationRequired = false) :
			base (message, inner)
		{
			ElevationRequired = elevationRequired;
		}
	}
}
