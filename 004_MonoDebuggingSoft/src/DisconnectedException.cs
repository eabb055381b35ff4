/*
 * Wraps a lost debugger connection under a fixed message, keeping the cause as the inner
 * exception.
 */
using System;

using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
	internal class DisconnectedException : DebuggerException
	{
		public DisconnectedException (Exception ex) : base ("The connection with the debugger has been lost. The target application may have exited.", ex)
		{
		}
	}
}
