/*
 * Exception for debugger startup failures that carries an ElevationRequired flag. The constructor
 * taking only an inner exception reuses that exception's message as its own.
 */
using System;

namespace Mono.Debugging.Client
{
  public class DebuggerStartupException : DebuggerException
  {
    public bool ElevationRequired { get; }
    public DebuggerStartupException (string message, bool elevationRequired = false): base(message)
    {
       ElevationRequired = elevationRequired;
    }

    public DebuggerStartupException (Exception inner, bool elevationRequired = false): this(inner.Message, inner, elevationRequired)
    {
    }

    public DebuggerStartupException(string message, Exception inner, bool elevationRequired = false): base(message, inner)
    {
      ElevationRequired = elevationRequired;
    }
  }
}
