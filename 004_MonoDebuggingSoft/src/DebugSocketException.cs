/*
 * Wraps a socket failure under a fixed port-in-use message, keeping the original as the inner
 * exception.
 */
using System;

using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
	internal class DebugSocketException : DebuggerException
	{
		public DebugSocketException (Exception ex) : base ("Could not open port for debugger. Another process may be using the port.", ex)
		{
		}
	}
}
