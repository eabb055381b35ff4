/*
 * Two exceptions that wrap an underlying error in a fixed, readable message: one for a lost
 * debugger connection and one for a debugger port that cannot be opened.
 */
using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
    internal class DisconnectedException : DebuggerException
    {
        public DisconnectedException(System.Exception ex) : base(
            "The connection with the debugger has been lost. The target application may have exited.", ex)
        {
        }
    }

    internal class DebugSocketException : DebuggerException
    {
        public DebugSocketException(System.Exception ex) : base(
            "Could not open port for debugger. Another process may be using the port.", ex)
        {
        }
    }
}
