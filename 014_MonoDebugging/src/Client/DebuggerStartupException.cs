/*
 * Signals a debugger startup failure and flags whether elevation is required. The constructor that
 * takes only an exception reuses that exception's message and keeps it as the inner cause.
 */
using System;

namespace Mono.Debugging.Client
{
  public class DebuggerStartupException : DebuggerException
  {
    public DebuggerStartupException(string message, bool elevationRequired = false) : base(message)
    {
      ElevationRequired = elevationRequired;
    }

    public DebuggerStartupException(Exception inner, bool elevationRequired = false)
      : this(inner.Message, inner, elevationRequired)
    {
    }

    public DebuggerStartupException(string message, Exception inner, bool elevationRequired = false)
      : base(message, inner)
    {
      ElevationRequired = elevationRequired;
    }

    public bool ElevationRequired { get; }
  }
}
