/*
 * An exception type for debugger failures, carrying a message and, optionally, the exception that
 * caused it.
 */
using System;

namespace Mono.Debugging.Client
{
  [Serializable]
  public class DebuggerException : Exception
  {
    public DebuggerException(string message) : base(message)
    {
    }

    public DebuggerException(string message, Exception inner) : base(message, inner)
    {
    }
  }
}
