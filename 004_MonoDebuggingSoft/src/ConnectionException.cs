/*
 * Wraps a failure to connect to the debugger under a fixed message.
 */
using System;

using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
	class ConnectionException : DebuggerException
	{
		public ConnectionException (Exception ex) :
			base ("Could not connect to the debugger.", ex)
		{
		}
	}
}
