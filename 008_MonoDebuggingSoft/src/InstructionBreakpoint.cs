/*
 * Breakpoint that records an IL offset and an optional method name alongside a file position. It
 * is built with an already terminated lifetime and with both base boolean options off.
 */
using System;
using Debugger.Common.PathResolution;
using JetBrains.Lifetimes;
using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// Instruction breakpoint
  /// </summary>
  [Serializable]
  public class InstructionBreakpoint : Breakpoint
  {
    public string MethodName { get; set; }

    public long ILOffset { get; private set; }

    public InstructionBreakpoint(IUserDebugPath fileName, int line, int column, long ilOffset) :
      base(Lifetime.Terminated, fileName, line, column, false, false)
    {
      ILOffset = ilOffset;
    }
  }
}
